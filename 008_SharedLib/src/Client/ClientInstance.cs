using System;
using System.Diagnostics;

namespace Client
{
    /// <summary>
    /// The running client program.
    /// </summary>
    public class ClientInstance
    {
        private static readonly ClientInstance instance = new ClientInstance();

        public static ClientInstance Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the handle of the client's main window.
        /// </summary>
        public IntPtr MainWindowHandle
        {
            get
            {
                using (Process process = Process.GetCurrentProcess())
                    return process.MainWindowHandle;
            }
        }

        /// <summary>
        /// Creates the model of a window that shows a notification message to the user.
        /// </summary>
        public INotifyWindowViewModel CreateNotificationModel(string message, WindowShowParams parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");
            return new NotifyWindowViewModel(message, parameters);
        }
    }
}
