/*
 * Builds a looping video storyboard from the skin's video path and stores it as an
 * application-wide resource, then loads the login screen's markup and shows or hides the control
 * as the client's login state changes. The resource is stored before InitializeComponent, so it
 * already exists when the markup loads.
 */
using Client;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SkinBase
{
    /// <summary>
    /// Interaction logic for LoginScreen.xaml
    /// </summary>
    public partial class LoginScreen : UserControl
    {
        public LoginScreen()
        {
            Storyboard videoStoryBoard = new Storyboard
            {
                Name = "_VIDEO_STORY_BOARD"
            };
            // If the skin handler call throws MissingMethodException, the storyboard stays empty
            // but is still registered below.
            try
            {
                string videoPath = ClientInstance.Instance.SkinHandler.VideoPath;
                if (!string.IsNullOrWhiteSpace(videoPath))
                {
                    videoStoryBoard.Children.Add(new MediaTimeline(new Uri(videoPath))
                    {
                        RepeatBehavior = RepeatBehavior.Forever
                    });
                }
            }
            catch (MissingMethodException)
            {
            }
            System.Windows.Application.Current.Resources["_VIDEO_STORY_BOARD"] = videoStoryBoard;
            this.InitializeComponent();
            ClientInstance.Instance.LoginStateChange += this.OnClientLoginStateChange;
        }

        private void OnClientLoginStateChange(object sender, UserEventArgs args)
        {
            // Only LoggedIn and NotLogedIn change visibility; any other state leaves it as it is.
            if (args.State == LoginState.LoggedIn)
            {
                this.Visibility = Visibility.Collapsed;
            }
            else if (args.State == LoginState.NotLogedIn)
            {
                this.Visibility = Visibility.Visible;
            }
        }
    }
}
