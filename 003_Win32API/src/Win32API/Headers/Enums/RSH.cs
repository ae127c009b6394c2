/*
 * Shell hook registration modes, numbered from deregister at 0 through 3.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum RSH
    {
        RSH_DEREGISTER = 0,
        RSH_REGISTER = 1,
        RSH_REGISTER_PROGMAN = 2,
        RSH_REGISTER_TASKMAN = 3,
    }
}
