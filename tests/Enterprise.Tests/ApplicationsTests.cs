using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SharedLib;
using SharedLib.Applications;
using SharedLib.Container;
using SharedLib.Deployment;
using Xunit;

namespace Enterprise.Tests
{
    public class ApplicationsTests
    {
        static ApplicationProfile NewApplication(int id, int category, params Executable[] executables)
        {
            var app = new ApplicationProfile { ID = id, Title = "App " + id, Category = category };
            foreach (var exe in executables)
                app.Executables.Add(exe);
            return app;
        }

        static Executable NewExecutable(int id, params DeploymentProfile[] deployments)
        {
            var exe = Executable.GetTemplate();
            exe.ID = id;
            foreach (var deployment in deployments)
                exe.DeploymentProfiles.Add(deployment);
            return exe;
        }

        [Fact]
        public void ContainerAddsFindsReplacesUnassignsAndRemoves()
        {
            var container = new ApplicationContainer();
            var events = new List<ContainerItemEventArgs>();
            container.ItemsEvent += (s, e) => events.Add(e);

            var deployment = new DeploymentProfile("src", "dst") { ID = 5, Name = "files" };
            var exe = NewExecutable(100, deployment);
            var app = NewApplication(10, 1, exe);
            container.Add(new Category { ID = 1, Name = "Games" });
            container.Add(app);

            var games = container.FindCategory(1);
            Assert.Same(app, container.FindApplicationByExecutable(100));
            Assert.Same(exe, container.GetProfile<IExecutable>(100));
            Assert.Same(deployment, container.FindDeploymentProfile(5));
            Assert.Same(games, app.Container);
            Assert.Same(app, exe.Container);
            Assert.Equal(new IItemBase[] { app }, games.Children);

            var newer = new DeploymentProfile { ID = 5, Name = "files v2" };
            container.Add(newer);
            Assert.Same(newer, exe.DeploymentProfiles.Single());
            Assert.Same(newer, container.GetProfile<IDeploymentProfile>(newer.Guid));
            Assert.True(container.NamedSharedProfileExists<DeploymentProfile>("FILES V2", 0));

            container.Unassign(newer);
            Assert.Empty(exe.DeploymentProfiles);
            Assert.Same(newer, container.UnasignedDeploymentProfiles.Single());
            container.Remove(app);
            Assert.Null(container.FindApplication(10));

            Assert.Equal(new[] { ContainerItemEventType.Add, ContainerItemEventType.Add, ContainerItemEventType.Add,
                ContainerItemEventType.Replace, ContainerItemEventType.Unassign, ContainerItemEventType.Remove },
                events.Select(e => e.Action).ToArray());
            Assert.Same(deployment, events[3].OldItems[0]);

            var mirror = new ApplicationContainer();
            events.ForEach(mirror.ProcessArguments);
            Assert.Equal(new[] { 1 }, mirror.Categories.Select(c => c.ID));
            Assert.Empty(mirror.Applications);
            Assert.Same(newer, mirror.DeploymentProfiles.Single());

            var maker = new SharedLib.Applications.Enterprise { ID = 3 };
            var made = NewApplication(11, 1);
            made.Developer = made.Publisher = 3;
            container.Add(maker);
            container.Add(made);
            container.Remove(maker);
            Assert.Same(games, made.Container);
            Assert.Empty(container.GetApplicationsByEnterprise(3));
        }

        [Fact]
        public void ContainerRejectsNullItemsAndUnknownProfileTypes()
        {
            var container = new ApplicationContainer();
            Assert.Throws<ArgumentNullException>(() => container.Add<Category>(null));
            Assert.Throws<ArgumentException>(() => container.GetProfile<string>(1));
            Assert.Throws<ArgumentNullException>(() => container.GetSortedProfilePathList(" "));
        }

        [Fact]
        public void CleanupPathsAreOrderedByUsage()
        {
            var root = TestHelpers.NewTempDirectory();
            var container = new ApplicationContainer();
            container.Add(NewApplication(1, 0, NewExecutable(11, new DeploymentProfile { ID = 21, Destination = Path.Combine(root, "a") })));
            container.Add(NewApplication(2, 0, NewExecutable(12, new DeploymentProfile { ID = 22, Destination = Path.Combine(root, "b") },
                new DeploymentProfile { ID = 23, Destination = "/elsewhere" })));
            container.Add(new ApplicationUsageStatistics(1, new List<ModuleUsageStatisitcis> { new ModuleUsageStatisitcis(1, 11, 1, 1, 600, DateTime.Now) }));

            var paths = container.GetSortedProfilePathList(root);
            Assert.Equal(new[] { 22, 21 }, paths.Keys);
            Assert.Equal(Path.Combine(root, "a"), paths[21].Single());
        }

        [Fact]
        public void ExecutableBuildsItsProcess()
        {
            var exe = new Executable
            {
                ID = 7,
                ExecutablePath = "/opt/games/doom/doom.x86",
                WorkingDirectory = "%EXECUTABLE_DIRECTORY%",
                Arguments = "-title \"%APPLICATION_TITLE%\" -exe %EXECUTABLE_ID%",
                RunMode = RunMode.Hidden
            };
            var process = exe.GetProcessForExecutable(new ApplicationProfile { ID = 3, Title = "Doom" });

            Assert.Equal("/opt/games/doom/doom.x86", process.StartInfo.FileName);
            Assert.Equal("/opt/games/doom/", process.StartInfo.WorkingDirectory);
            Assert.Equal("-title \"Doom\" -exe 7", process.StartInfo.Arguments);
            Assert.Equal(ProcessWindowStyle.Hidden, process.StartInfo.WindowStyle);
            Assert.True(process.StartInfo.CreateNoWindow);
            Assert.Null(Environment.GetEnvironmentVariable(SharedFunctions.EXECUTABLE_ID));
        }

        [Fact]
        public void ExecutableCloneIsDeepAndDetached()
        {
            var exe = NewExecutable(1, new DeploymentProfile { ID = 2 });
            exe.LicenseProfiles.Add(new LicenseProfile { ID = 3, Name = "keys" });
            exe.VisualOptions.ImageData = new byte[] { 1, 2, 3 };
            exe.Container = NewApplication(9, 0);

            var clone = exe.Clone();
            Assert.Null(clone.Container);
            Assert.Equal(new byte[] { 1, 2, 3 }, clone.VisualOptions.ImageData);
            Assert.NotSame(exe.VisualOptions.ImageData, clone.VisualOptions.ImageData);
            Assert.Equal("keys", clone.LicenseProfiles.Single().Name);
            Assert.NotSame(exe.LicenseProfiles[0], clone.LicenseProfiles[0]);
            Assert.True(clone.IsItemAssigned(new DeploymentProfile { ID = 2 }));
            Assert.Throws<ArgumentException>(() => clone.ReplaceReferences(clone));
        }

        [Fact]
        public void UsageStatisticsAddUp()
        {
            var last = new DateTime(2024, 5, 1, 20, 0, 0);
            var stats = new ApplicationUsageStatistics(10, new List<ModuleUsageStatisitcis>
            {
                new ModuleUsageStatisitcis(10, 100, 1, 1, 60, last.AddDays(-1)),
                new ModuleUsageStatisitcis(10, 101, 2, 1, 30, last)
            });
            Assert.Equal(2, stats.TotalRuns);
            Assert.Equal(TimeSpan.FromSeconds(90), stats.TotalSpan);
            Assert.Equal(last, stats.LastRun);
            Assert.Equal(DateTime.MinValue, new ApplicationUsageStatistics(1).LastRun);
        }
    }
}
