using System;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;

using SharedLib.ViewModels;
using SharedLib.Configuration;

namespace ConfigurationTool.ViewModels
{
    // The wizard takes its steps in the order their types stand in the assembly: the welcome step (in
    // SetupWizardViewModel.cs, compiled first), then these. The settings are saved on the move to the last step.

    [Export(typeof(IWizardItemViewModel))]
    public class DataBaseWizardItem : ValidateViewModelBase<SharedLib.Views.IView>, IWizardItemViewModel, IWizardSwitchValidate {
        private DatabaseServerType dbType;
        private String dbConnectionString;

        [ImportingConstructor]
        public DataBaseWizardItem(Views.DataBaseWizardView view) : base(view) {
        }

        public DatabaseServerType DbType {
            get { return this.dbType; }
            set {
                this.SetProperty(ref this.dbType, value, "DbType");
            }
        }

        [Required]
        public String DbConnectionString {
            get { return this.dbConnectionString; }
            set {
                this.SetPropertyAndValidate(ref this.dbConnectionString, value, "DbConnectionString");
            }
        }

        #region IWizardSwitchValidate
        public Task<Boolean> SwitchValidateAsync() {
            return Task.FromResult<Boolean>(true);
        }
        #endregion
    }

    [Export(typeof(IWizardItemViewModel))]
    public class SubscriptionWizardItem : ValidateViewModelBase<SharedLib.Views.IView>, IWizardItemViewModel, IWizardSwitchValidate {
        private String subscriptionUsername;
        private String subscriptionPassword;

        [ImportingConstructor]
        public SubscriptionWizardItem(Views.SubscriptionWizardView view) : base(view) {
        }

        [Required]
        public String SubscriptionUsername {
            get { return this.subscriptionUsername; }
            set {
                this.SetPropertyAndValidate(ref this.subscriptionUsername, value, "SubscriptionUsername");
            }
        }

        [Required]
        public String SubscriptionPassword {
            get { return this.subscriptionPassword; }
            set {
                this.SetPropertyAndValidate(ref this.subscriptionPassword, value, "SubscriptionPassword");
            }
        }

        #region IWizardSwitchValidate
        public Task<Boolean> SwitchValidateAsync() {
            return Task.FromResult<Boolean>(true);
        }
        #endregion
    }

    /// <summary>
    /// The last step, reached once the settings are saved: the wizard is accepted from here.
    /// </summary>
    [Export(typeof(IWizardItemViewModel))]
    public class FinishWizardItem : ValidateViewModelBase<SharedLib.Views.IView>, IWizardItemViewModel {
        [ImportingConstructor]
        public FinishWizardItem(Views.FinishWizardView view) : base(view) {
        }
    }
}
