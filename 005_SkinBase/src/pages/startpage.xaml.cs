/*
 * Builds a row of launcher tabs from the XML file named by the current UI configuration. Each tab
 * starts an external process when it is clicked. On load, the Configuration/Tabs node is read by
 * hand into AppTab objects, and each one becomes a TabItem. Mouse-down and key-down are swallowed
 * and the tabs cannot take focus, so a tab acts as a button instead of being selected. The page
 * also replays an animation whenever the embedded application view gets a new data context. Any
 * error while loading the file is shown in a message box instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Media.Animation;
using SkinLib;
using SkinInterfaces;

namespace SkinBase
{
    public partial class StartPage : UserControl,ICustomComponent
    {
        public StartPage()
        {
            InitializeComponent();
            // appview is created by InitializeComponent, so this subscription has to come after
            // that call.
            appview.DataContextChanged += ApplicationViewDataContextChanged;
            DataContextChanged += StartPage_DataContextChanged;
            Loaded += OnLoaded;
        }

        private void StartPage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no configuration or no file name, the page simply has no tabs; nothing is
                // reported.
                UIConfiguration config = UIHandler.Current.UIConfiguration;
                if (config == null)
                {
                    return;
                }
                string filename = config.FileName;
                if (string.IsNullOrWhiteSpace(filename))
                {
                    return;
                }
                XmlDocument uidocument = new XmlDocument();
                uidocument.Load(filename);
                // The path is relative to the document node, so the root element must be named
                // Configuration. If Tabs is missing, no tabs are added.
                var tabsNode = uidocument.SelectSingleNode("Configuration/Tabs");
                if (tabsNode != null)
                {
                    List<AppTab> tabList = new List<AppTab>();
                    foreach (XmlNode tabNode in tabsNode.ChildNodes)
                    {
                        AppTab appTab = new AppTab()
                        {
                            ProcessConfig = new ProcessConfig()
                        };
                        // The display name and process config are taken by position as the first
                        // and second child nodes, not by element name. A tab with fewer children
                        // or an empty name element raises an exception that ends the whole load in
                        // the outer catch.
                        XmlNode DisplayNameNode = tabNode.ChildNodes[0];
                        XmlNode ProcessConfigNode = tabNode.ChildNodes[1];
                        appTab.DisplayName = DisplayNameNode.FirstChild.Value;
                        if (ProcessConfigNode.HasChildNodes)
                        {
                            // Each setting is looked up by element name and is optional. A missing
                            // element leaves that property null, but an element with no text
                            // throws on FirstChild.
                            if (ProcessConfigNode["FileName"] != null)
                            {
                                appTab.ProcessConfig.FileName = ProcessConfigNode["FileName"].FirstChild.Value;
                            }
                            if (ProcessConfigNode["Arguments"] != null)
                            {
                                appTab.ProcessConfig.Arguments = ProcessConfigNode["Arguments"].FirstChild.Value;
                            }
                            if (ProcessConfigNode["WorkingDirectory"] != null)
                            {
                                appTab.ProcessConfig.WorkingDirectory = ProcessConfigNode["WorkingDirectory"].FirstChild.Value;
                            }
                        }
                        tabList.Add(appTab);
                    }
                    tabList.ForEach(x => {
                        TabItem tabitem = new TabItem();
                        tabitem.PreviewMouseUp += (s, ea) =>
                        {
                            // The click source inherits the TabItem's DataContext, which is the
                            // AppTab set below, so t is the tab that was clicked.
                            AppTab t = (ea.Source as FrameworkElement).DataContext as AppTab;
                            if (t != null)
                            {
                                // Marking the event handled keeps the click from bubbling on to
                                // the tab control once a launch is attempted.
                                ea.Handled = true;
                                try
                                {
                                    string fileName = t.ProcessConfig.FileName;
                                    string arguments = t.ProcessConfig.Arguments;
                                    string Workingdir = t.ProcessConfig.WorkingDirectory;

                                    // Environment variables are expanded in each non-blank value,
                                    // so "%WINDIR%\\notepad.exe" becomes a full path. Blank values
                                    // pass through unchanged. Any launch failure, such as a null
                                    // file name, is silently discarded by the empty catch.
                                    Process.Start(new ProcessStartInfo()
                                    {
                                        FileName = !string.IsNullOrWhiteSpace(fileName) ? Environment.ExpandEnvironmentVariables(fileName) : fileName,
                                        Arguments = !string.IsNullOrWhiteSpace(arguments) ? Environment.ExpandEnvironmentVariables(arguments) : arguments,
                                        WorkingDirectory = !string.IsNullOrWhiteSpace(Workingdir) ? Environment.ExpandEnvironmentVariables(Workingdir) : Workingdir
                                    });
                                }
                                catch { }
                            }
                        };
                        // Swallowing keys, together with Focusable being false, keeps the keyboard
                        // from selecting tabs.
                        tabitem.PreviewKeyDown += (s,ea) =>
                        {
                            ea.Handled = true;
                        };
                        // Handling mouse-down in the preview phase stops the TabItem from becoming
                        // selected, so only the mouse-up launch takes effect.
                        tabitem.PreviewMouseDown += (s,ea) =>
                        {
                            ea.Handled = true;
                        };
                        tabitem.DataContext = x;
                        tabitem.Focusable = false;
                        tabitem.Header = x.DisplayName;
                        SelectionTab.Items.Add(tabitem);
                    });

                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text, including the stack, to the user; tabs added
                // before the failure remain.
                MessageBox.Show(ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ApplicationViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // FindResource throws if the key is missing. The null check only covers a resource
            // that exists but is not a Storyboard.
            Storyboard appChangedStoryboard = this.FindResource("AppChangedAnimation") as Storyboard;
            if (appChangedStoryboard != null)
            {
                appChangedStoryboard.Begin();
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors. Events from anything other than
            // SelectionTab are stopped here, while SelectionTab's own events keep bubbling.
            e.Handled = e.OriginalSource != SelectionTab;
        }

        #region ICustomComponent Members

        public ComponentTypes Type
        {
            get { return ComponentTypes.Page; }
        }

        #endregion

        /// <summary>
        /// A launcher entry; the XML attribute order matches the positional read in OnLoaded,
        /// DisplayName first and ProcessConfig second.
        /// </summary>
        [XmlType("AppTab")]
        public class AppTab
        {
            [XmlElement("DisplayName", IsNullable = true, Order = 0)]
            public string DisplayName { get; set; }

            [XmlElement("ProcessConfig", IsNullable = true, Order = 1)]
            public ProcessConfig ProcessConfig { get; set; }
        }

        /// <summary>
        /// Launch settings for one tab; each value may be null when its element is absent from the
        /// configuration.
        /// </summary>
        [XmlType("ProcessConfig")]
        public class ProcessConfig
        {
            [XmlElement("FileName", IsNullable = true, Order = 0)]
            public string FileName { get; set; }
            [XmlElement("Arguments", IsNullable = true, Order = 1)]
            public string Arguments { get; set; }
            [XmlElement("WorkingDirectory", IsNullable = true, Order = 2)]
            public string WorkingDirectory { get; set; }
        }
    }
}
