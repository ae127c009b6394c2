using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Client;
using IntegrationLib;
using SkinInterfaces;
using SkinLib;

namespace SkinHost
{
    /// <summary>
    /// The shortest client program for the skin: it creates the client, composes SkinBase.dll with MEF, shows the
    /// exported main window and places the skin's components into its panels. It stands in for the product's sign-in:
    /// Enter logs in (Shift+Enter tries a login that fails) and, once logged in, logs out.
    /// Usage: SkinHost.exe [login video path]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application application = new Application();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            ClientInstance client = ClientInstance.Instance;
            client.SkinHandler.VideoPath = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
            UIHandler.Current.UIConfiguration.FileName = Path.Combine(folder, "UIConfiguration.xml");

            AssemblyCatalog catalog = new AssemblyCatalog(Path.Combine(folder, "SkinBase.dll"));
            IOverlayDisplayWindow mainWindow = (IOverlayDisplayWindow)new CompositionContainer(catalog).GetExportedValue<IMainWindow>();
            Window window = (Window)mainWindow;
            foreach (Type type in catalog.Assembly.GetTypes().Where(t => t.IsClass && (typeof(ICustomComponent).IsAssignableFrom(t) || typeof(IControlBox).IsAssignableFrom(t))))
            {
                object component = Activator.CreateInstance(type);
                if (component is IControlBox controlBox)
                {
                    controlBox.CloseButton.Click += (s, e) => window.Close();
                    controlBox.MinimizeButton.Click += (s, e) => window.WindowState = WindowState.Minimized;
                    controlBox.MaximizeButton.Click += (s, e) => window.WindowState = controlBox.MaximizeButton.IsChecked == true ? WindowState.Maximized : WindowState.Normal;
                    controlBox.SendToBackgroundButton.Click += (s, e) => window.Topmost = controlBox.SendToBackgroundButton.IsChecked != true;
                    controlBox.DragThumb.DragDelta += (s, e) => { window.Left += e.HorizontalChange; window.Top += e.VerticalChange; };
                }
                bool page = component is ICustomComponent custom && custom.Type == ComponentTypes.Page;
                (page ? mainWindow.DesktopPanel : mainWindow.ForegroundPanel).Items.Add(component);
            }
            window.KeyDown += async (s, e) =>
            {
                if (e.Key != Key.Enter)
                    return;
                if (client.LoginState == LoginState.LoggedIn)
                {
                    client.SetLoginState(LoginState.LoggingOut);
                    client.SetActivity(StartupModuleActivity.StoringPersonalFiles);
                    await Task.Delay(1500);
                    client.SetLoginState(LoginState.NotLogedIn);
                }
                else if (client.LoginState == LoginState.NotLogedIn || client.LoginState == LoginState.Failed)
                {
                    bool fail = Keyboard.Modifiers == ModifierKeys.Shift;
                    client.SetLoginState(LoginState.LoggingIn);
                    foreach (StartupModuleActivity activity in new[] { StartupModuleActivity.Connecting, StartupModuleActivity.Authenticating, StartupModuleActivity.LoadingProfile, StartupModuleActivity.RestoringPersonalFiles, StartupModuleActivity.RunningTasks })
                    {
                        client.SetActivity(activity);
                        await Task.Delay(1000);
                        if (fail && activity == StartupModuleActivity.Authenticating)
                        {
                            client.SetLoginState(LoginState.Failed, LoginResult.InvalidCredentials);
                            return;
                        }
                    }
                    client.SetLoginState(LoginState.LoggedIn);
                }
            };
            application.Run(window);
        }
    }
}
