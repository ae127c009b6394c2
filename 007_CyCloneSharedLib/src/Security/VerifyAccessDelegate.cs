/*
 * Signature for handlers notified when a share list verifies access.
 */
using SharedLib.Dispatcher;

namespace CyClone.Security
{
	public delegate void VerifyAccessDelegate(cySharesList sender, VerifyAccessEventArgs e);
}
