using System;
using System.IO;
using System.Linq;
using System.Net;
using CyClone;
using ICSharpCode.SharpZipLib.Core;
using SharedLib.Configuration;
using SharedLib.Deployment;
using Xunit;

namespace Enterprise.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void FileListFiltersRealPaths()
        {
            var dir = TestHelpers.NewTempDirectory();
            foreach (var name in new[] { "game.exe", "engine.dll", "setup.exe", "readme.txt" })
                File.WriteAllText(Path.Combine(dir, name), name);
            foreach (var name in new[] { "bin", "obj", "save" })
                Directory.CreateDirectory(Path.Combine(dir, name));

            var list = new FileList { IncludeFiles = "*.exe;*.dll", ExcludeFiles = "setup*", ExcludeDirectories = "obj;sav?" };
            var files = new NameFilter(list.FileFilter);
            var dirs = new NameFilter(list.DirectoryFilter);

            Assert.Equal(new[] { "engine.dll", "game.exe" },
                Directory.GetFiles(dir).Select(Path.GetFileName).Where(files.IsMatch).OrderBy(x => x));
            Assert.Equal(new[] { "bin" }, Directory.GetDirectories(dir).Select(Path.GetFileName).Where(dirs.IsMatch));
            Assert.Equal("", new FileList().FileFilter);
        }

        [Fact]
        public void DeploymentProfileFromTemplateAndFileList()
        {
            var profile = DeploymentProfile.GetTemplate();
            profile.Source = @"\\server\games\doom";
            profile.IncludeFiles = "*.wad";
            Assert.Equal(FileInfoLevel.MixdOpt | FileInfoLevel.User | FileInfoLevel.Attributes, profile.ComparisonLevel);
            Assert.False(profile.IncludeSubDirectories);

            profile.IncludeSubDirectories = true;
            profile.DeployOptions |= DeployOptionType.IgnoreCleanUp;
            Assert.True(profile.IncludeSubDirectories && profile.IgnoreCleanup && !profile.MirrorDestination);
            profile.ComparisonLevel = FileInfoLevel.None;
            Assert.Equal(FileInfoLevel.MixdOpt, profile.ComparisonLevel);

            var copy = FileList.FromFileList(profile);
            Assert.Equal(profile.FileFilter, copy.FileFilter);
            Assert.True(copy.IncludeSubDirectories);
            profile.IncludeSubDirectories = false;
            Assert.False(FileList.FromFileList(profile).IncludeSubDirectories);
            Assert.Throws<ArgumentNullException>(() => FileList.FromFileList(null));
        }

        [Fact]
        public void ConnectionSettingsEndpoint()
        {
            var settings = new ConnectionSettings { Hostname = "localhost", IpAddress = "0.0.0.0", ServerPort = 44966 };
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 44966), settings.Endpoint);
            Assert.Equal("localhost:44966", settings.ToString());

            settings.IpAddress = "10.0.0.1";
            Assert.Equal(IPAddress.Parse("10.0.0.1"), settings.Endpoint.Address);
            settings.ServerPort = 70000;
            Assert.False(settings.IsValid);
            settings.ServerPort = 1;
            settings.IpAddress = "not an address";
            Assert.False(settings.IsValid);
            Assert.Null(new ConnectionSettings { ServerPort = 1 }.Endpoint);
        }
    }
}
