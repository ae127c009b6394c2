/*
 * Delegate shapes for stream write, close, seek and set-length calls.
 */
using System.IO;

namespace CyClone.Core
{
	public delegate void StreamWriteDelegte(byte[] buffer, int offset, int count);
	public delegate void StreamCloseDelegate();
	public delegate void StreamSeekDelegate(long offset, SeekOrigin origin);
	public delegate void StreamSetLengthDelegate(long length);
}
