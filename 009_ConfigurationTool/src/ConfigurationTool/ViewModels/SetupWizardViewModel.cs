/*
 * Runs a setup wizard whose pages are found by MEF and shown in import order. Moving forward first
 * lets the current page validate itself, and it can block or cancel the move. Before the final
 * page is shown, the database and subscription choices from two specific pages are merged into
 * Service.json in the working directory. The file is created with defaults if it does not yet
 * exist. Cancel or Accept shuts the application down.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using System.Windows;

using System.ComponentModel.Composition;

using System.ComponentModel.DataAnnotations;

using Newtonsoft.Json;

using SkinInterfaces;

using SharedLib.ViewModels;
using SharedLib.Configuration;


namespace ConfigurationTool.ViewModels
{
    [Export]
    public class SetupWizardViewModel : SharedLib.ViewModels.WizardViewModelBase<Views.SetupWizzardView>, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Resolved against the current working directory when the view model is built.
        /// </summary>
        private readonly String SETTINGS_CONFIGURATION_FILE_PATH = Path.Combine(Environment.CurrentDirectory, "Service.json");


        [ImportingConstructor]
        public SetupWizardViewModel(Views.SetupWizzardView view) : base(view) {
        }

        /// <summary>
        /// MEF assigns every exported IWizardItemViewModel here. They are copied into Items, which
        /// is the list the base class navigates.
        /// </summary>
        [ImportMany(typeof(IWizardItemViewModel))]
        public IEnumerable<IWizardItemViewModel> WizzardItems {
            get { return this.Items.Cast<IWizardItemViewModel>(); }
            set { this.Items = value.ToList(); }
        }

        #region IPartImportsSatisfiedNotification 
        /// <summary>
        /// Runs after the pages are imported, so a first page exists to select unless no page was
        /// exported.
        /// </summary>
        public void OnImportsSatisfied() {
            this.SelectFirstOrDefault();
        }
        #endregion

        protected override Boolean OnCanMoveNextCommand(Object parameter) {
            return !this.IsSelectedLast;
        }

        /// <summary>
        /// Pages implementing IWizardSwitchValidate are validated synchronously and then asked
        /// asynchronously whether to proceed. A page without the interface always advances.
        /// </summary>
        protected override async void OnMoveNextCommand(Object parameter) {
            IWizardSwitchValidate validator = this.SelectedItem as IWizardSwitchValidate;

            try {
                this.IsEnumerating = true;

                if (validator != null) {
                    validator.Validate();
                    if (validator.HasErrors) {
                        return; // validation failed.
                    }
                    if (!await validator.SwitchValidateAsync()) {
                        return; // switch was cancelled
                    }
                }
                
                // Saving happens just before the last page is shown, on a worker thread. An
                // exception there skips SelectNext, so the wizard stays on the current page.
                if (this.IsNextLast) {
                    // save configuration
                    await Task.Run(() => { this.SaveOrUpdateConfiguration(); });
                }

                this.SelectNext();
                this.ResetCommands();
            } catch(Exception ex) {
                // Shows the full exception text, stack trace included, over the main window.
                MessageBox.Show(
                    Application.Current.MainWindow,
                    ex.ToString(),
                    "Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );
            } finally {
                this.IsEnumerating = false;
            }
        }

        /// <summary>
        /// Going back is blocked on the last page as well as the first, because the configuration
        /// has already been written by then.
        /// </summary>
        protected override Boolean OnCanMovePreviousCommand(Object parameter) {
            return !this.IsSelectedFirst && !this.IsSelectedLast;
        }

        protected override void OnMovePreviousCommand(Object parameter) {
            this.SelectPrevious();

            this.ResetCommands();
        }

        /// <summary>
        /// Cancel is always available and ends the application without saving anything not yet
        /// written.
        /// </summary>
        protected override Boolean OnCanCancelCommand(Object param) {
            return true;
        }

        protected override void OnCancelCommand(object parame) {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Accept is offered only on the last page, after the configuration has been saved.
        /// </summary>
        protected override Boolean OnCanAcceptCommand(Object parame) {
            return this.IsSelectedLast;
        }

        protected override void OnAcceptCommand(object param) {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// An existing file is read leniently: unknown JSON members and null values are ignored, so
        /// settings from other tools survive the rewrite.
        /// </summary>
        private void SaveOrUpdateConfiguration() {
            ConfigurationRoot rootConfig;
            if(File.Exists(SETTINGS_CONFIGURATION_FILE_PATH)) {
                using (FileStream input = new FileStream(SETTINGS_CONFIGURATION_FILE_PATH, FileMode.Open, FileAccess.Read)) {
                    using (StreamReader stReader = new StreamReader(input)) {
                        using (JsonTextReader reader = new JsonTextReader(stReader)) {
                            rootConfig = new JsonSerializer() {
                                MissingMemberHandling = MissingMemberHandling.Ignore,
                                NullValueHandling = NullValueHandling.Ignore
                            }.Deserialize<ConfigurationRoot>(reader);
                        }
                    }
                }
            } else {
                rootConfig = new ConfigurationRoot();
                rootConfig.SetDefaults();
            }

            // Single throws unless exactly one page of each type was imported. The exception
            // reaches the error box in OnMoveNextCommand.
            DataBaseWizardItem dbWizardItem = this.WizzardItems.Where(x => x is DataBaseWizardItem).Single() as DataBaseWizardItem;
            SubscriptionWizardItem subWizardItem = this.WizzardItems.Where(x => x is SubscriptionWizardItem).Single() as SubscriptionWizardItem;

            ServiceDatabaseConfig dbConfig = rootConfig.Service.Database;
            // Invalid database settings are reset before only the type and connection string are
            // overwritten; the other database settings keep their loaded values.
            dbConfig.ResetInvalidProperties();
            dbConfig.DbType = dbWizardItem.DbType;
            dbConfig.DbConnectionString = dbWizardItem.DbConnectionString;

            GlobalSubscriptionConfig subConfig = rootConfig.Global.Subscription;
            subConfig.SubscriptionUsername = subWizardItem.SubscriptionUsername;
            subConfig.SubscriptionPassword = subWizardItem.SubscriptionPassword;

            // save configuration in file as json
            using (FileStream writeStream = new FileStream(SETTINGS_CONFIGURATION_FILE_PATH, FileMode.OpenOrCreate, FileAccess.ReadWrite)) {
                // OpenOrCreate does not truncate, so the length is cleared to stop a shorter new
                // document leaving old bytes at the end.
                writeStream.SetLength(0);
                using (StreamWriter stWriter = new StreamWriter(writeStream)) {
                    using (JsonTextWriter writer = new JsonTextWriter(stWriter)) {
                        // The output is indented, writes properties holding default values and
                        // leaves out those that are null.
                        JsonSerializer jsonSerializer = new JsonSerializer() {
                            Formatting = Formatting.Indented,
                            DefaultValueHandling = DefaultValueHandling.Include,
                            NullValueHandling = NullValueHandling.Ignore,
                        };

                        jsonSerializer.Serialize(writer, rootConfig);
                    }
                }
            }
        }
    }


    /// <summary>
    /// The welcome page of the wizard, exported as one of its items.
    /// </summary>
    [Export(typeof(IWizardItemViewModel))]
    public class WelcomeWizardItem : ValidateViewModelBase<SharedLib.Views.IView>, IWizardItemViewModel, IWizardSwitchValidate {
        [ImportingConstructor]
        public WelcomeWizardItem(Views.WelcomeWizardView view) : base(view) {
        }

        [Import]
        public Views.ShellView Shell { get; set; }

        #region IWizardSwitchValidate 
        /// <summary>
        /// Always allows the move, so leaving this page depends only on its validation errors.
        /// </summary>
        public System.Threading.Tasks.Task<Boolean> SwitchValidateAsync() {
            return Task.FromResult<Boolean>(true);
        }
        #endregion
    }
}
