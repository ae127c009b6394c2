using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows;

using ConfigurationTool.ViewModels;
using ConfigurationTool.Views;

namespace ConfigurationTool
{
    /// <summary>
    /// The tool's start: composes the view models, the wizard's steps and the views of this assembly with MEF and
    /// shows the shell with the setup wizard and the service installer.
    /// </summary>
    public class App : Application
    {
        private CompositionContainer container;

        [STAThread]
        public static void Main() {
            new App().Run();
        }

        public SetupWizardViewModel Wizard { get; private set; }

        public ServiceInstallerViewModel ServiceInstaller { get; private set; }

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            this.container = new CompositionContainer(new AssemblyCatalog(typeof(App).Assembly));
            this.Wizard = this.container.GetExportedValue<SetupWizardViewModel>();
            this.ServiceInstaller = this.container.GetExportedValue<ServiceInstallerViewModel>();

            ShellView shell = this.container.GetExportedValue<ShellView>();
            shell.DataContext = this;
            this.MainWindow = (Window)shell.Element;
            this.MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e) {
            this.container.Dispose();
            base.OnExit(e);
        }
    }
}
