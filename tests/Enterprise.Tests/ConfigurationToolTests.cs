using System;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using ConfigurationTool.ViewModels;
using ConfigurationTool.Views;
using Newtonsoft.Json;
using SharedLib.Configuration;
using SharedLib.ViewModels;
using Xunit;

namespace Enterprise.Tests
{
    [CollectionDefinition("current directory", DisableParallelization = true)]
    public class CurrentDirectoryCollection
    {
    }

    // Under Mono the wizard's Next cannot run: its handler shows WPF's MessageBox on an error, so the whole method
    // fails to compile without PresentationFramework. The tests run what Next runs: the steps' validation, the
    // selection and the private SaveOrUpdateConfiguration. Cancel and Accept call WPF's Application.Shutdown.
    [Collection("current directory")]
    public class ConfigurationToolTests
    {
        class Run
        {
            public SetupWizardViewModel Wizard;
            public DataBaseWizardItem Database = new DataBaseWizardItem(new DataBaseWizardView());
            public SubscriptionWizardItem Subscription = new SubscriptionWizardItem(new SubscriptionWizardView());
            public FinishWizardItem Finish = new FinishWizardItem(new FinishWizardView());

            // The wizard as the tool composes it, started in the folder (it keeps Service.json in the current one).
            public Run(string folder)
            {
                var current = Environment.CurrentDirectory;
                Environment.CurrentDirectory = folder;
                try { Wizard = new SetupWizardViewModel(new SetupWizzardView()); }
                finally { Environment.CurrentDirectory = current; }
                Wizard.WizzardItems = new IWizardItemViewModel[] { new WelcomeWizardItem(new WelcomeWizardView()), Database, Subscription, Finish };
                Wizard.OnImportsSatisfied();
            }

            public void Save() => typeof(SetupWizardViewModel)
                .GetMethod("SaveOrUpdateConfiguration", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Wizard, null);
        }

        [Fact]
        public void WizardSavesServiceJsonAndTheNextRunUpdatesIt()
        {
            var folder = TestHelpers.NewTempDirectory();
            var first = new Run(folder);
            first.Database.DbType = DatabaseServerType.MsSql;
            first.Database.DbConnectionString = "Server=.\\SQLEXPRESS;Database=Gizmo;Integrated Security=True";
            first.Subscription.SubscriptionUsername = "cafe";
            first.Subscription.SubscriptionPassword = "secret";
            first.Save();

            var second = new Run(folder);
            second.Database.DbConnectionString = "Server=db";
            second.Subscription.SubscriptionUsername = "cafe2";
            second.Subscription.SubscriptionPassword = "pw";
            second.Save();

            var saved = JsonConvert.DeserializeObject<ConfigurationRoot>(File.ReadAllText(Path.Combine(folder, "Service.json")));
            Assert.Equal(DatabaseServerType.MySql, saved.Service.Database.DbType);
            Assert.Equal("Server=db", saved.Service.Database.DbConnectionString);
            Assert.Equal("cafe2", saved.Global.Subscription.SubscriptionUsername);
            Assert.Equal("pw", saved.Global.Subscription.SubscriptionPassword);
        }

        [Fact]
        public void WizardStepsValidateAndCommandsFollowTheStep()
        {
            var run = new Run(TestHelpers.NewTempDirectory());
            var wizard = run.Wizard;
            Assert.True(wizard.IsSelectedFirst);
            Assert.True(wizard.MoveNextCommand.CanExecute(null));
            Assert.False(wizard.MovePreviousCommand.CanExecute(null));
            Assert.False(wizard.AcceptCommand.CanExecute(null));
            Assert.True(wizard.CancelCommand.CanExecute(null));

            // Next validates the step and stays on it while it has errors.
            run.Database.Validate();
            Assert.True(run.Database.HasErrors);
            run.Database.DbConnectionString = "Server=db";
            Assert.False(run.Database.HasErrors);
            run.Subscription.SubscriptionUsername = "cafe";
            run.Subscription.Validate();
            Assert.True(run.Subscription.HasErrors);

            wizard.SelectNext();
            wizard.SelectNext();
            Assert.True(wizard.IsNextLast);
            wizard.MovePreviousCommand.Execute(null);
            Assert.Same(run.Database, wizard.SelectedItem);

            wizard.SelectedItem = run.Finish;
            Assert.False(wizard.MoveNextCommand.CanExecute(null));
            Assert.False(wizard.MovePreviousCommand.CanExecute(null));
            Assert.True(wizard.AcceptCommand.CanExecute(null));
        }

        [Fact]
        public void ServiceInstallerCommandsFollowValidationAndServiceState()
        {
            var installer = new ServiceInstallerViewModel(new ServiceInstallerView());
            Func<bool[]> enabled = () => new[] {
                installer.ServiceInstallCommand.CanExecute(null), installer.ServiceUninstallCommand.CanExecute(null),
                installer.ServiceStartCommand.CanExecute(null), installer.ServiceStopCommand.CanExecute(null) };
            Action<ServiceControllerStatus> status = s => typeof(ServiceInstallerViewModel).GetProperty("ServiceStatus").SetValue(installer, s);

            installer.ServicePassword = "";
            Assert.Equal(new[] { false, false, false, false }, enabled());
            installer.ServicePassword = "secret";
            installer.ServiceUserName = new string('u', 21);
            Assert.False(installer.IsValid);
            installer.ServiceUserName = "operator";
            Assert.Equal(new[] { true, false, false, false }, enabled());

            // The service manager's answers, as the poll sets them.
            installer.IsInstalled = true;
            status(ServiceControllerStatus.Stopped);
            Assert.Equal(new[] { false, true, true, false }, enabled());
            status(ServiceControllerStatus.Running);
            Assert.Equal(new[] { false, false, false, true }, enabled());
            installer.IsAsyncExecuting = true;
            Assert.Equal(new[] { false, false, false, false }, enabled());

            // An installed service needs no password.
            installer.ServicePassword = "";
            Assert.True(installer.IsValid);
        }
    }
}
