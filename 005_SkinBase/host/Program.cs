using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using Client;
using SkinInterfaces;
using SkinLib;

namespace SkinHost
{
    /// <summary>
    /// The shortest client program for the skin: it creates the client, composes SkinBase.dll with MEF, shows the
    /// exported main window and places the skin's components into its panels.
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
            application.Run(window);
        }
    }
}
