/*
 * Holds three activation key strings for the driver components, each fixed once the type is
 * initialized.
 */
namespace CyClone.Drivers
{
    /// <summary>
    /// Driver activation keys
    /// </summary>
    public static class Keys
    {
        public static readonly string CALLBACK_FILE_SYSTEM_KEY = "YOUR_CALLBACK_FILE_SYSTEM_KEY";
        public static readonly string CALLBACK_FILTER_KEY = "YOUR_CALLBACK_FILTER_KEY";
        public static readonly string RAW_DISK_KEY = "YOUR_RAW_DISK_KEY";
    }
}
