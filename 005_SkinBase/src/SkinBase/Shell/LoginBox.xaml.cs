/*
 * Drives the login panel's visual states. While the control is loaded, it listens to the client's
 * login-state and activity events and passes each one to the UI thread. It then switches between
 * the login, logging_in, logged_in, login_failed and logging_out elements using cloned InAnimation
 * and OutAnimation storyboards. A failed login shows its reason and then, after a further delay,
 * animates back to the login form. The activity text is visible only while logging in or out, and
 * it is cleared whenever it is shown or hidden.
 */
using Client;
using SharedLib;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SkinBase
{
    /// <summary>
    /// Interaction logic for LoginBox.xaml
    /// </summary>
    public partial class LoginBox : UserControl
    {
        public LoginBox()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
        }
        /// <summary>
        /// In every branch the outgoing element's OutAnimation starts at once, and the incoming
        /// element's InAnimation is delayed by 500 ms.
        /// </summary>
        private void AnimateStateChnage(object sender, Client.UserEventArgs args)
        {
            try
            {
                if (args.State == LoginState.LoggingIn)
                {
                    this.ShowActivity();
                    // Cloning gives this run its own storyboards, so setting their target and
                    // BeginTime leaves the shared resources unchanged for the other branches.
                    Storyboard inAnimation = ((System.Windows.Media.Animation.Storyboard)this.FindResource("InAnimation")).Clone();
                    Storyboard outAnimation = ((System.Windows.Media.Animation.Storyboard)this.FindResource("OutAnimation")).Clone();
                    // Storyboard.Target set on the storyboard itself applies to its child
                    // animations that name no target of their own.
                    inAnimation.SetValue(Storyboard.TargetProperty, this.logging_in);
                    outAnimation.SetValue(Storyboard.TargetProperty, this.login);
                    inAnimation.BeginTime = TimeSpan.FromMilliseconds(500.0);
                    outAnimation.Begin();
                    inAnimation.Begin();
                }
                else if (args.State == LoginState.LoggedIn)
                {
                    this.HideActivity();
                    Storyboard inAnimation = ((Storyboard)this.FindResource("InAnimation")).Clone();
                    Storyboard outAnimation = ((Storyboard)this.FindResource("OutAnimation")).Clone();
                    inAnimation.SetValue(Storyboard.TargetProperty, this.logged_in);
                    outAnimation.SetValue(Storyboard.TargetProperty, this.logging_in);
                    inAnimation.BeginTime = TimeSpan.FromMilliseconds(500.0);
                    outAnimation.Begin();
                    inAnimation.Begin();
                }
                else if (args.State == LoginState.Failed)
                {
                    this.HideActivity();
                    // FailReason is shown through ToString, not through the localization lookup
                    // that the activity text uses.
                    this.fail_reason.Text = args.FailReason.ToString();
                    Storyboard inAnimation = ((Storyboard)this.FindResource("InAnimation")).Clone();
                    Storyboard outAnimation = ((Storyboard)this.FindResource("OutAnimation")).Clone();
                    inAnimation.SetValue(Storyboard.TargetProperty, this.login_failed);
                    outAnimation.SetValue(Storyboard.TargetProperty, this.logging_in);
                    inAnimation.BeginTime = TimeSpan.FromMilliseconds(500.0);
                    outAnimation.Begin();
                    // Only the failure branch chains a second step: when the failure panel's in
                    // animation completes, OnAnimationCompleted returns to the login form.
                    inAnimation.Completed += new EventHandler(this.OnAnimationCompleted);
                    inAnimation.Begin();
                }
                else if (args.State == LoginState.LoggingOut)
                {
                    this.ShowActivity();
                    Storyboard inAnimation = ((Storyboard)this.FindResource("InAnimation")).Clone();
                    Storyboard outAnimation = ((Storyboard)this.FindResource("OutAnimation")).Clone();
                    inAnimation.SetValue(Storyboard.TargetProperty, this.logging_out);
                    outAnimation.SetValue(Storyboard.TargetProperty, this.logged_in);
                    inAnimation.BeginTime = TimeSpan.FromMilliseconds(500.0);
                    outAnimation.Begin();
                    inAnimation.Begin();
                }
                else if (args.State == LoginState.NotLogedIn)
                {
                    this.HideActivity();
                    Storyboard inAnimation = ((Storyboard)this.FindResource("InAnimation")).Clone();
                    Storyboard outAnimation = ((Storyboard)this.FindResource("OutAnimation")).Clone();
                    inAnimation.SetValue(Storyboard.TargetProperty, this.login);
                    // The outgoing element is chosen from the previous state; an old state outside
                    // these four leaves the outgoing storyboard without a target set here.
                    if (args.OldState == LoginState.LoggingOut)
                    {
                        outAnimation.SetValue(Storyboard.TargetProperty, this.logging_out);
                    }
                    if (args.OldState == LoginState.LoggedIn)
                    {
                        outAnimation.SetValue(Storyboard.TargetProperty, this.logged_in);
                    }
                    if (args.OldState == LoginState.LoggingIn)
                    {
                        outAnimation.SetValue(Storyboard.TargetProperty, this.logging_in);
                    }
                    if (args.OldState == LoginState.Failed)
                    {
                        outAnimation.SetValue(Storyboard.TargetProperty, this.login_failed);
                    }
                    inAnimation.BeginTime = TimeSpan.FromMilliseconds(500.0);
                    outAnimation.Begin();
                    inAnimation.Begin();
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing resource, is written to Trace and does not
                // escape the dispatcher callback.
                System.Diagnostics.Trace.WriteLine(string.Format("LoginBox:AnimateStateChnage:{0}", ex));
            }
        }

        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            try
            {
                Storyboard inAnimation = ((Storyboard)this.FindResource("InAnimation")).Clone();
                Storyboard outAnimation = ((Storyboard)this.FindResource("OutAnimation")).Clone();
                inAnimation.SetValue(Storyboard.TargetProperty, this.login);
                outAnimation.SetValue(Storyboard.TargetProperty, this.login_failed);
                // Counted from the end of the failure animation, the failure panel starts leaving
                // after 3.0 s and the login form starts returning at 3.5 s.
                inAnimation.BeginTime = TimeSpan.FromSeconds(3.5);
                outAnimation.BeginTime = TimeSpan.FromSeconds(3.0);
                outAnimation.Begin();
                inAnimation.Begin();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("LoginBox:OnAnimationCompleted:{0}", ex));
            }
        }

        private void ClearActivity()
        {
            this.activity.Text = string.Empty;
        }

        /// <summary>
        /// Clearing before showing keeps the previous activity text from reappearing, and
        /// HideActivity hides before it clears.
        /// </summary>
        private void ShowActivity()
        {
            this.ClearActivity();
            this.activity.Visibility = Visibility.Visible;
        }

        private void HideActivity()
        {
            // Hidden, unlike Collapsed, keeps the text's layout space, so the surrounding elements
            // do not shift.
            this.activity.Visibility = Visibility.Hidden;
            this.ClearActivity();
        }

        private void LoginStateChange(object sender, Client.UserEventArgs args)
        {
            // BeginInvoke queues the animation work on the control's dispatcher thread and returns
            // at once, so the code that raised the event does not wait for it.
            this.Dispatcher.BeginInvoke(new IntegrationLib.LoginStateChanagedDelegate(this.AnimateStateChnage), sender, args);
        }

        private void ActivityChange(object sender, Client.ClientActivityEventArgs current)
        {
            this.Dispatcher.BeginInvoke(new CurrentActivityDelegate(this.OnClientActivityChanged), current.Activity);
        }

        private void OnClientActivityChanged(StartupModuleActivity current)
        {
            // The activity value is turned into display text through the client's localization
            // lookup.
            this.activity.Text = (Client.ClientInstance.Instance.GetLocalizedObject<String>(current));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // No subscription is made in the designer, so loading the control in the designer does
            // not touch ClientInstance.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            Client.ClientInstance.Instance.LoginStateChange += new EventHandler<Client.UserEventArgs>(this.LoginStateChange);
            Client.ClientInstance.Instance.ActivityChange += new EventHandler<Client.ClientActivityEventArgs>(this.ActivityChange);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // A new delegate still removes the earlier subscription, because delegates compare
            // equal by target and method; without this the client's events would keep the control
            // referenced after it unloads.
            ClientInstance.Instance.LoginStateChange -= new EventHandler<Client.UserEventArgs>(this.LoginStateChange);
            ClientInstance.Instance.ActivityChange -= new EventHandler<Client.ClientActivityEventArgs>(this.ActivityChange);
        }
    }
}
