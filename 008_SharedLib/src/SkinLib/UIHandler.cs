namespace SkinLib
{
    /// <summary>
    /// The UI configuration of the client.
    /// </summary>
    public class UIHandler
    {
        private static readonly UIHandler current = new UIHandler();

        private UIHandler()
        {
            UIConfiguration = new UIConfiguration();
        }

        public static UIHandler Current
        {
            get { return current; }
        }

        public UIConfiguration UIConfiguration { get; set; }
    }

    public class UIConfiguration
    {
        /// <summary>
        /// Path of the UI configuration XML file (Configuration/Tabs: the start page's tabs).
        /// </summary>
        public string FileName { get; set; }
    }
}
