using System;

namespace SharedLib.Applications
{
    /// <summary>
    /// Represents window options.
    /// </summary>
    [Serializable]
    public class WindowOptionsBase : ItemBase
    {
        #region Constructors

        /// <summary>
        /// Fields keep their defaults: both strings start null and the timeout starts at zero.
        /// </summary>
        public WindowOptionsBase()
        {
           
        }

        #endregion Constructors

        #region Fields

        private string windowName;
        private string windowText;
        /// <summary>
        /// The setter accepts any int, including zero and negative values, without checks.
        /// </summary>
        private int waitTimeout;

        #endregion Fields

        #region Properties


        /// <summary>
        /// Gets or sets the monitored window caption.
        /// </summary>
        public string WindowName
        {
            get { return windowName; }

            set
            {
                // No validation: null and empty captions are stored as given and still raise the
                // WindowName change notification.
                windowName = value;
                RaisePropertyChanged("WindowName");
            }
        }

        /// <summary>
        /// Gets or sets window text.
        /// </summary>
        /// <remarks>
        /// Not all windows have window text. For example, Most controls, such as edit and button controls, 
        /// have their own text (assuming that these controls have any text at all). 
        /// Controls on dialog boxes have window text that is defined by the 
        /// dialog box template. However, usually this text cannot be 
        /// changed as it remains fixed for the life of the control.
        /// </remarks>
        public string WindowText
        {
            get { return windowText; }

            set
            {
                windowText = value;
                RaisePropertyChanged("WindowText");
            }
        }

        /// <summary>
        /// Gets or sets a waiting timeout for the specified window to appear.
        /// </summary>
        public int WaitTimeout
        {
            get { return waitTimeout; }
            set
            {
                waitTimeout = value;
                RaisePropertyChanged("WaitTimeout");
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Adds no members; all window settings live in WindowOptionsBase.
    /// </summary>
    [Serializable]
    public class WindowOptions : WindowOptionsBase { }

}
