/*
 * Base for search dialogs that filter their items with a wildcard pattern built from typed text.
 * Setting FilterString builds a case-insensitive pattern that matches the text anywhere, or clears
 * it when the text is blank, then requests a deferred refresh. After each refresh, the first item
 * is selected while filter text is present; otherwise the selection is cleared.
 */
using System.Text.RegularExpressions;
using CoreLib;
using SharedLib.Views;

namespace SharedLib.ViewModels
{
    public abstract class SearchDialogViewModel<TItemType, TView> :
        DialogSelectOfTypeViewModelBase<TItemType, TView>
        where TView : IClosableView
    {
        Wildcard filter;
        protected Wildcard Filter
        {
            get
            {
                // A null filter is replaced on read by the plain "*" pattern, so a cleared filter
                // reads back as "*".
                if (this.filter == null)
                {
                    this.filter = new Wildcard("*", RegexOptions.Compiled);
                }
                return this.filter;
            }
            set
            {
                this.filter = value;
            }
        }
        string filterString;
        public string FilterString
        {
            get
            {
                return this.filterString;
            }
            set
            {
                this.SetProperty(ref this.filterString, value, nameof(this.FilterString));
                this.OnFilterChanged(value, this.filterString);
            }
        }

        bool hasResults;
        public bool HasResults
        {
            get
            {
                return this.hasResults;
            }
            protected set
            {
                this.SetProperty(ref this.hasResults, value, nameof(HasResults));
            }
        }

        /// <summary>
        /// Starts at 5; this class only stores and announces it.
        /// </summary>
        int maxResults = 5;
        public int MaxResults
        {
            get
            {
                return this.maxResults;
            }
            set
            {
                this.SetProperty(ref this.maxResults, value, nameof(this.MaxResults));
            }
        }

        public SearchDialogViewModel(TView view)
            : base(view)
        {
        }

        #region protected functions
        protected virtual void OnFilterChanged(string newFilter, string oldFilter)
        {
            // For example, the text abc becomes *abc*. Blank or whitespace text stores null, which
            // Filter turns into "*" on the next read.
            this.Filter = string.IsNullOrWhiteSpace(newFilter) ? null : new Wildcard("*" + newFilter + "*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            this.DeferrRefresh();
        }

        protected override void OnRefresh()
        {
            base.OnRefresh();
            // Uses the same blank test as OnFilterChanged, so the selection rule matches whether a
            // pattern was built.
            if (!string.IsNullOrWhiteSpace(this.FilterString))
            {
                this.SelectFirstOrDefault();
            }
            else
            {
                this.SelectedItem = default;
            }
        }
        #endregion
    }
}
