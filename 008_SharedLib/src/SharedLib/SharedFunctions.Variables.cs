namespace SharedLib
{
    using System;
    using System.Globalization;
    using System.IO;
    using SharedLib.Applications;

    /// <summary>
    /// The environment variables of an application and of an executable, which their paths and arguments may use.
    /// Callers hold <see cref="ENVIRONMENT_LOCK"/> from setting the variables until they are unset.
    /// </summary>
    public static partial class SharedFunctions
    {
        public const string APPLICATION_ID = "APPLICATION_ID";
        public const string APPLICATION_TITLE = "APPLICATION_TITLE";
        public const string EXECUTABLE_ID = "EXECUTABLE_ID";
        public const string EXECUTABLE_DIRECTORY = "EXECUTABLE_DIRECTORY";

        public static readonly object ENVIRONMENT_LOCK = new object();

        public static void SetVariables(IApplicationProfile profile)
        {
            Environment.SetEnvironmentVariable(APPLICATION_ID, profile.ID.ToString(CultureInfo.InvariantCulture));
            Environment.SetEnvironmentVariable(APPLICATION_TITLE, profile.Title);
        }

        public static void UnsetVariables(IApplicationProfile profile)
        {
            Environment.SetEnvironmentVariable(APPLICATION_ID, null);
            Environment.SetEnvironmentVariable(APPLICATION_TITLE, null);
        }

        public static void SetVariables(IExecutable executable)
        {
            Environment.SetEnvironmentVariable(EXECUTABLE_ID, executable.ID.ToString(CultureInfo.InvariantCulture));
            Environment.SetEnvironmentVariable(EXECUTABLE_DIRECTORY, string.IsNullOrWhiteSpace(executable.ExecutablePath) ? null
                : Path.GetDirectoryName(Environment.ExpandEnvironmentVariables(executable.ExecutablePath)));
        }

        public static void UnsetVariables(IExecutable executable)
        {
            Environment.SetEnvironmentVariable(EXECUTABLE_ID, null);
            Environment.SetEnvironmentVariable(EXECUTABLE_DIRECTORY, null);
        }
    }
}
