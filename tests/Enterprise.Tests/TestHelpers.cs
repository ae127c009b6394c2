using System;
using System.Diagnostics;
using System.IO;

namespace Enterprise.Tests
{
    static class TestHelpers
    {
        public static string RepositoryRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "Enterprise.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string NewTempDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), "enterprise-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Runs a program to its end and returns its exit code and output.</summary>
        public static (int ExitCode, string Output) Run(string fileName, string arguments, string path = null)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            if (path != null)
                info.EnvironmentVariables["PATH"] = path + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        /// <summary>Builds a Windows Installer package holding the given file under APPDIR, with msitools' wixl.</summary>
        public static string BuildMsi(string folder, string version, string fileName)
        {
            File.WriteAllText(Path.Combine(folder, fileName), "installed by the package");
            var wxs = Path.Combine(folder, "package.wxs");
            File.WriteAllText(wxs, $@"<?xml version=""1.0""?>
<Wix xmlns=""http://schemas.microsoft.com/wix/2006/wi"">
  <Product Id=""*"" Name=""TestApp"" Version=""{version}"" Manufacturer=""Test"" UpgradeCode=""11111111-2222-3333-4444-555555555555"" Language=""1033"">
    <Package InstallerVersion=""200"" Compressed=""yes"" />
    <Media Id=""1"" Cabinet=""app.cab"" EmbedCab=""yes"" />
    <Directory Id=""TARGETDIR"" Name=""SourceDir"">
      <Directory Id=""ProgramFilesFolder"">
        <Directory Id=""APPDIR"" Name=""TestApp"">
          <Component Id=""C1"" Guid=""*""><File Id=""F1"" Source=""{fileName}"" /></Component>
        </Directory>
      </Directory>
    </Directory>
    <Feature Id=""Main"" Level=""1""><ComponentRef Id=""C1"" /></Feature>
  </Product>
</Wix>");
            var msi = Path.Combine(folder, "package.msi");
            var result = Run("wixl", $"-o \"{msi}\" \"{wxs}\"");
            if (result.ExitCode != 0)
                throw new InvalidOperationException(result.Output);
            File.Delete(Path.Combine(folder, fileName));
            return msi;
        }
    }
}
