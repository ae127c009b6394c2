namespace SharedLib.Applications
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;
    using CoreLib;
    using SharedLib.Container;

    /// <summary>
    /// A category of the catalogue. Its children are its sub-categories and applications; while a filter is set, only
    /// the applications whose title contains the filter (wildcards allowed) and the sub-categories left with children.
    /// Its container is the parent category.
    /// </summary>
    [Serializable]
    public class Category : ItemBase, ICategory
    {
        private string name;
        private int parentId;
        private bool isEnabled = true;
        private bool isExpanded;

        [NonSerialized]
        private string filter;

        [NonSerialized]
        private ApplicationContainer parentContainer;

        [NonSerialized]
        private ObservableCollection<IItemBase> children;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public int ParentID
        {
            get { return parentId; }
            set
            {
                parentId = value;
                RaisePropertyChanged("ParentID");
                RaisePropertyChanged("IsRoot");
            }
        }

        public bool IsRoot
        {
            get { return ParentID == 0; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                RaisePropertyChanged("IsEnabled");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Gets or sets the text that applications must contain to be listed (applied by the next refresh).
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                RaisePropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Gets or sets the catalogue the category belongs to.
        /// </summary>
        public ApplicationContainer ParentContainer
        {
            get { return parentContainer; }
            set
            {
                parentContainer = value;
                RaisePropertyChanged("ParentContainer");
            }
        }

        public ObservableCollection<IItemBase> Children
        {
            get { return children ?? (children = new ObservableCollection<IItemBase>()); }
        }

        public bool HasChildren
        {
            get { return Children.Count > 0; }
        }

        /// <summary>
        /// Lists the children again from the catalogue.
        /// </summary>
        public void Refresh()
        {
            var items = new List<IItemBase>();
            if (ParentContainer != null)
            {
                var wildcard = string.IsNullOrWhiteSpace(Filter) ? null
                    : new Wildcard("*" + Filter + "*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                items.AddRange(ParentContainer.Categories
                    .Where(c => c != this && c.ParentID == ID && (wildcard == null || c.HasChildren))
                    .OrderBy(c => c.Name));
                items.AddRange(ParentContainer.GetApplicationsByCategory(ID)
                    .Where(a => wildcard == null || (a.Title != null && wildcard.IsMatch(a.Title)))
                    .OrderBy(a => a.Title));
            }

            Children.Clear();
            foreach (var item in items)
                Children.Add(item);
            RaisePropertyChanged("HasChildren");
        }

        /// <summary>
        /// Refreshes on the dispatcher's thread at background priority; without a dispatcher refreshes at once and returns null.
        /// </summary>
        public DispatcherOperation BeginRefresh(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                Refresh();
                return null;
            }
            return dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Refresh));
        }
    }
}
