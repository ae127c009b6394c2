namespace SkinBase
{
    #region

    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Client;
    using SkinInterfaces;

    #endregion

    /// <summary>
    ///     Interaction logic for ClientInterface.xaml
    /// </summary>
    [Export(typeof(IOverlayDisplayWindow))]
    [Export(typeof(IMainWindow))]
    public partial class ClientInterface : IOverlayDisplayWindow, IMainWindow {
        #region Constructors and Destructors

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public ClientInterface() {
            this.InitializeComponent();

            this.KeyDown += this.OnOverlayKeyDown;

            this.OverlayPanel.MouseLeftButtonDown += this.OnOverlayMouseLeftButtonDown;

            ClientInstance.Instance.LoginStateChange += this.OnClientLoginStateChange;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Any login state change closes an open overlay.
        /// </summary>
        private void OnClientLoginStateChange(object sender, UserEventArgs args) {
            if (this.IsOverlayShown) {
                this.ClearOverlay();
            }
        }

        private void OnOverlayKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape && this.IsOverlayShown) {
                this.ClearOverlay();
            }
        }

        private void OnOverlayMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Clicks on the overlay's content bubble up to here too, so any click that its content
            // does not handle closes the overlay.
            this.ClearOverlay();
        }

        #endregion

        #region IOverlayDisplayWindow Interface Implementation

        #region Properties

        /// <summary>
        ///     Contains a reference to the background panel as an ItemsControl object.
        /// </summary>
        public ItemsControl BackgroundPanel {
            get {
                return this.background_panel;
            }
        }

        /// <summary>
        ///     Contains a reference to the foreground panel as an ItemsControl object.
        /// </summary>
        public ItemsControl ForegroundPanel {
            get {
                return this.foreground_panel;
            }
        }

        /// <summary>
        ///     Contains a reference to the desktop panel as an ItemsControl object.
        /// </summary>
        public ItemsControl DesktopPanel {
            get {
                return this.dektop_panel;
            }
        }

        /// <summary>
        ///     Specifies if the overlay has contents.
        /// </summary>
        public bool IsOverlayShown {
            get {
                // Hidden and Collapsed both count as not shown.
                return this.OverlayPanel.Visibility == Visibility.Visible;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Embeds the UIElement into the overlay panel and displays it.
        /// </summary>
        /// <param name="content">UIElement to display.</param>
        public void SetOverlay(UIElement content) {
            // Runs later on the UI thread, so this may be called from any thread, and
            // IsOverlayShown does not change until the queued action runs.
            this.Dispatcher.BeginInvoke(
                new Action(
                    () => {
                        this.OverlayPanel.Visibility = Visibility.Visible;
                        // The overlay holds at most one child, and the previous content is
                        // detached before the new one is added.
                        this.OverlayPanel.Children.Clear();
                        this.OverlayPanel.Children.Add(content);
                        this.OverlayPanel.BringIntoView();
                        this.OverlayPanel.Focus();
                    }));
        }

        /// <summary>
        ///     Clear the contents of the overlay and hides it.
        /// </summary>
        public void ClearOverlay() {
            // Queued like SetOverlay, so a clear requested after a set runs after it.
            this.Dispatcher.BeginInvoke(
                new Action(
                    () => {
                        this.OverlayPanel.Visibility = Visibility.Collapsed;
                        // Removing the children detaches the content, so the same element can be
                        // passed to SetOverlay again or placed elsewhere.
                        this.OverlayPanel.Children.Clear();
                    }));
        }

        #endregion

        #endregion

        #region Private properties

        private Grid OverlayPanel {
            get {
                return this.overlay;
            }
        }

        #endregion
    }
}
