using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using CyClone;
using ICSharpCode.SharpZipLib.Core;
using Microsoft.Win32;
using SharedLib.Configuration;
using SharedLib.Deployment;
using SharedLib.Management;
using SharedLib.Plugins;
using TransformLib.Encryption;
using Win32API.Headers.Shlobj.Defenitions;
using Xunit;

namespace Enterprise.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ClientSettingsSaveAndLoadBack()
        {
            var dir = TestHelpers.NewTempDirectory();
            var oldDataPath = ClientSettings.GetRegistryDataPath();
            try
            {
                var settings = new ClientSettings { FilePath = Path.Combine(dir, "Cache", "Settings.gcf") };
                settings.SetDefaults();
                Assert.Equal("default", settings.SkinName);
                Assert.Equal(Path.Combine(settings.DataPath, "Skins"), settings.SkinsPath);

                settings.DataPath = dir;
                settings.Number = 7;
                settings.ManagerPassword = "secret";
                settings.VirtualDesktopItems[CSIDL.System] = true;
                settings.TimeNotificationMessage = new string('x', 5000);
                settings.SaveSettings();
                var longLength = new FileInfo(settings.FilePath).Length;
                settings.TimeNotificationMessage = "";
                settings.SaveSettings();
                Assert.True(new FileInfo(settings.FilePath).Length < longLength - 4000);

                Assert.True(ClientSettings.TryGetCacheSettingsFileName(out var cached));
                Assert.Equal(settings.FilePath, cached);
                var loaded = SharedSettings.FromFile<ClientSettings>(cached);
                Assert.Equal(7, loaded.Number);
                Assert.Equal(SHA1.EncodeStringToBase64("secret"), loaded.ManagerPassword);
                Assert.True(loaded.VirtualDesktopItems[CSIDL.System]);
                Assert.Equal(KnownFolderTypes.All, loaded.RedirectedFolders);

                var copy = new ClientSettings();
                copy.Initialize(loaded, false);
                Assert.True(copy.IsInitialized);
                Assert.Equal(loaded.ManagerPassword, copy.ManagerPassword);
                Assert.Equal(Path.Combine(dir, "Modules"), copy.ModulesPath);
                copy.ManagerPassword = " ";
                Assert.Equal(" ", copy.ManagerPassword);
                Assert.Throws<ArgumentNullException>(() => copy.Initialize(null));
            }
            finally
            {
                if (oldDataPath != null)
                    ClientSettings.SetRegistryDataPath(oldDataPath);
                else
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\CyreLia", false);
            }
        }

        [Fact]
        public void ServiceSettingsSaveAndLoadBack()
        {
            var settings = new ServiceSettings { FilePath = Path.Combine(TestHelpers.NewTempDirectory(), "Service.gcf") };
            settings.SetDefaults();
            Assert.True(settings.IsNetworkSettingsValid);
            Assert.Equal("0.0.0.0", settings.BindAddress);
            settings.BindAddress = "300.1.1.1";
            Assert.Equal("0.0.0.0", settings.BindAddress);

            settings.Set("BindPort", "5000");
            settings.Set("EnableKeepAlive", (object)"False");
            settings.Set("NoSuchSetting", "1");
            settings.Client.SkinName = "dark";
            settings.Plugins.Add(new PluginConfiguration { FileName = "Billing.dll" });
            settings.SaveSettings();

            var loaded = SharedSettings.FromFile<ServiceSettings>(settings.FilePath);
            Assert.Equal(5000, loaded.Get<int>("BindPort"));
            Assert.False(loaded.EnableKeepAlive);
            Assert.Equal(44967, loaded.ManagerPort);
            Assert.Equal("dark", loaded.Client.SkinName);
            Assert.Equal("Billing.dll", loaded.Plugins.Single().FileName);
            loaded.ManagerPort = 70000;
            Assert.False(loaded.IsNetworkSettingsValid);
            Assert.Throws<ArgumentException>(() => loaded.Get<int>("NoSuchSetting"));
            Assert.Throws<ArgumentException>(() => new ServiceSettings().SaveSettings());
            Assert.Throws<FileNotFoundException>(() => SharedSettings.FromFile<ServiceSettings>(settings.FilePath + ".missing"));

            File.WriteAllBytes(settings.FilePath, TransformLib.Transformation.Serialize(new Uri("http://cafe/")));
            Assert.Throws<SerializationException>(() => SharedSettings.FromFile<ServiceSettings>(settings.FilePath));
        }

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
            Assert.Equal(IPAddress.Loopback, settings.Endpoint.Address);
            settings.Hostname = null;
            Assert.False(settings.IsValid);
            Assert.Null(new ConnectionSettings { ServerPort = 1 }.Endpoint);
            Assert.Equal(new IPEndPoint(IPAddress.Loopback, 44966), new ConnectionSettings { Hostname = "localhost", ServerPort = 44966 }.Endpoint);
        }

        [Fact]
        public void VariableDataContractRoundTrip()
        {
            var serializer = new DataContractSerializer(typeof(Variable));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new Variable { Name = "GAMES", Value = @"C:\Games" });
            stream.Position = 0;
            var loaded = (Variable)serializer.ReadObject(stream);
            Assert.Equal(("GAMES", @"C:\Games", "%GAMES%"), (loaded.Name, loaded.Value, loaded.FullName));
        }
    }
}
