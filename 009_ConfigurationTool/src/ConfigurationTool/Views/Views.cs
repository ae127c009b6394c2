using System;
using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

using ConfigurationTool.ViewModels;

namespace ConfigurationTool.Views
{
    /// <summary>
    /// A view: it holds the view model it shows and loads its WPF element from its XAML page (Views/NAME.xaml) when
    /// the element is first asked for, with the view model as the element's data context. No field or base type of
    /// a view is a WPF type, so the view models that name a view load where WPF does not run.
    /// </summary>
    public abstract class ViewBase : SharedLib.Views.IView
    {
        private readonly String page;
        private Object dataContext;
        private Object element;

        protected ViewBase(String page) {
            this.page = page;
        }

        public Object DataContext {
            get { return this.dataContext; }
            set {
                this.dataContext = value;
                if (this.element != null) {
                    SetElementDataContext(this.element, value);
                }
            }
        }

        public Object Element {
            get {
                if (this.element == null) {
                    this.element = this.CreateElement();
                    SetElementDataContext(this.element, this.dataContext);
                }
                return this.element;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual Object CreateElement() {
            return this.LoadPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Object LoadPage() {
            return Application.LoadComponent(new Uri(String.Format("/ConfigurationTool;component/ConfigurationTool/Views/{0}.xaml", this.page), UriKind.Relative));
        }

        /// <summary>
        /// Loads the element and hands what is typed into its password box (named "password") to the view model.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Object CreateElementWithPassword(Action<Object, String> setPassword) {
            FrameworkElement element = (FrameworkElement)this.LoadPage();
            ((PasswordBox)element.FindName("password")).PasswordChanged += (sender, e) => setPassword(this.DataContext, ((PasswordBox)sender).Password);
            return element;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetElementDataContext(Object element, Object dataContext) {
            ((FrameworkElement)element).DataContext = dataContext;
        }
    }

    /// <summary>
    /// The main window: a tab with the setup wizard and one with the service installer.
    /// </summary>
    [Export]
    public class ShellView : ViewBase
    {
        public ShellView() : base("ShellView") {
        }
    }

    [Export]
    public class SetupWizzardView : ViewBase
    {
        public SetupWizzardView() : base("SetupWizzardView") {
        }
    }

    [Export]
    public class WelcomeWizardView : ViewBase
    {
        public WelcomeWizardView() : base("WelcomeWizardView") {
        }
    }

    [Export]
    public class DataBaseWizardView : ViewBase
    {
        public DataBaseWizardView() : base("DataBaseWizardView") {
        }
    }

    [Export]
    public class SubscriptionWizardView : ViewBase
    {
        public SubscriptionWizardView() : base("SubscriptionWizardView") {
        }

        protected override Object CreateElement() {
            return this.CreateElementWithPassword((viewModel, password) => ((SubscriptionWizardItem)viewModel).SubscriptionPassword = password);
        }
    }

    [Export]
    public class FinishWizardView : ViewBase
    {
        public FinishWizardView() : base("FinishWizardView") {
        }
    }

    [Export]
    public class ServiceInstallerView : ViewBase
    {
        public ServiceInstallerView() : base("ServiceInstallerView") {
        }

        protected override Object CreateElement() {
            return this.CreateElementWithPassword((viewModel, password) => ((ServiceInstallerViewModel)viewModel).ServicePassword = password);
        }
    }
}
