/*
 * Tracks which category, application profile and executable are current from the selected tree
 * item, and applies a throttled text filter to every category of an ApplicationContainer. The
 * extension methods walk an item's Container chain upward to find the profile or executable that
 * encloses it, and CurrentItemChange uses them to fill the current properties. Setting Filter
 * restarts a one-shot timer. When the timer fires, pending refreshes are aborted, each category
 * gets the filter text and starts a refresh on the UI dispatcher, and a delegate run
 * asynchronously waits for those refreshes before expanding categories on the UI thread. The
 * opLock object guards both the timer and the list of pending dispatcher operations.
 */
using System;
using System.Diagnostics;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows;
using System.Threading;
using SharedLib.Container;
using System.ComponentModel;
using SharedLib.Applications;
using SharedLib.Services.ViewModels;
using System.Linq;

namespace SharedLib.ViewModels
{
    using System.Collections.Generic;

    public static class ItemBaseExtensions
    {
        /// <summary>
        /// Walks up through Container links: returns the item itself if it is a profile, otherwise
        /// a profile container, and gives up with null at a Category or at an item with no
        /// container. A profile whose Container is null therefore yields null.
        /// </summary>
        public static ApplicationProfile FindProfile(this IItemBase self)
        {
            if (self.Container != null)
            {
                // This covers case where app profile is a child of category
                if (self is ApplicationProfile)
                    return self as ApplicationProfile;

                if (self.Container is ApplicationProfile)
                    return self.Container as ApplicationProfile;

                if (self is Category)
                    return null;

                return FindProfile(self.Container);
            }
            return null;
        }

        /// <summary>
        /// The container is tested before the item itself, so an Executable nested in another
        /// Executable returns the outer one. The walk stops with null at a Category, at an
        /// ApplicationProfile, or at an item with no container.
        /// </summary>
        public static Executable FindExecutable(this IItemBase self)
        {
            if (self.Container != null)
            {
                if (self.Container is Executable)
                    return self.Container as Executable;

                if (self is Executable)
                    return self as Executable;

                if (self is Category || self is ApplicationProfile)
                    return null;
                return FindExecutable(self.Container);
            }
            return null;
        }


    }

    public abstract class CategoryViewModel : SelectionViewModelBase, ICategoryView
    {
        protected ListCollectionView rootview;
        protected ApplicationProfile currentApplication;
        protected Executable currentExecutable;
        protected Category currentCategory;
        protected ApplicationContainer container;
        protected PersonalUserFile currentPersonalUserFile;
        protected IItemBase currentItem;
        protected string filter;

        /// <summary>
        /// One-shot timer that delays the filter pass; it is disposed and recreated on every Filter
        /// change.
        /// </summary>
        private Timer filterTimer;
        private object opLock = new object();
        /// <summary>
        /// Delay in milliseconds between the last Filter change and the start of filtering.
        /// </summary>
        private int searchThrottle = 500;
        /// <summary>
        /// Dispatcher operations started by the latest filter pass; read and cleared only under
        /// opLock.
        /// </summary>
        private List<DispatcherOperation> searchOpeartions = new List<DispatcherOperation>();


        public CategoryViewModel(ApplicationContainer parent)
        {
            this.Container = parent;
            ExistingOnly = false;
        }

        public virtual ApplicationProfile CurrentApplication
        {
            get { return currentApplication; }
            protected set
            {
                var old = currentApplication;
                currentApplication = value;
                RaisePropertyChanged("CurrentApplication");
                // The property-changed event is always raised, but the hook runs only when the
                // reference actually changes.
                if (value != old)
                    CurrentApplicationChanged(value, old);
            }
        }

        public virtual Executable CurrentExecutable
        {
            get { return currentExecutable; }
            protected set
            {
                var old = currentExecutable;
                currentExecutable = value;
                RaisePropertyChanged("CurrentExecutable");
                // Unlike the other setters, the hook also runs when the old value was null, so
                // setting null over null still calls CurrentExecutableChanged.
                if (value != old || old == null)
                    CurrentExecutableChanged(value, old);
            }
        }

        public virtual Category CurrentCategory
        {
            get { return currentCategory; }
            protected set
            {
                var old = currentCategory;
                currentCategory = value;
                RaisePropertyChanged("CurrentCategory");
                if (value != old)
                    CurrentCategoryChanged(value, old);
            }
        }

        public virtual ListCollectionView Root
        {
            get
            {
                if (rootview == null)
                {
                    // Built lazily on the first read, so Container must be set by then.
                    rootview = new ListCollectionView(Container.Categories);
                    // order by "is root" with root categories first, then alpha sort
                    rootview.SortDescriptions.Add(new SortDescription("IsRoot", ListSortDirection.Descending));
                    rootview.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    // we apply filter only to root categories since we are filtering in the categories themselves
                    rootview.Filter = new Predicate<object>(child => ((Category)child).ParentID == 0);
                }
                return rootview;
            }
            protected set
            {
                rootview = value;
                RaisePropertyChanged("Root");
            }
        }

        public ApplicationContainer Container
        {
            get { return container; }
            set
            {
                var old = container;
                container = value;
                RaisePropertyChanged("Container");
                // The hook runs on every assignment, even when the same container is set again.
                OnContainerChanaged(value, old);
            }
        }

        public IItemBase CurrentItem
        {
            get { return currentItem; }
            set
            {
                currentItem = value;
                RaisePropertyChanged("CurrentItem");
            }
        }

        public virtual string Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                RaisePropertyChanged("Filter");
                OnFilterChanged(value);
            }
        }

        public int SearchThrottle
        {
            get { return searchThrottle; }
            set
            {
                searchThrottle = value;
                RaisePropertyChanged("SearchThrottle");
            }
        }

        public void DisableAll()
        {
            if (Container != null)
            {
                foreach (Category cat in Container.Categories)
                    cat.IsEnabled = false;
            }
        }

        public void EnableAll()
        {
            if (Container != null)
            {
                foreach (Category cat in Container.Categories)
                    cat.IsEnabled = true;
            }
        }

        public void CollapseAll()
        {
            if (Container != null)
            {
                foreach (Category cat in Container.Categories)
                    cat.IsExpanded = false;
            }
        }

        /// <summary>
        /// Debounces typing. With the default 500 ms, typing "a" and then "ab" within that time
        /// disposes the first timer, so only "ab" is filtered, 500 ms after the last keystroke.
        /// </summary>
        void OnFilterChanged(string filter)
        {
            // The unlocked check skips taking the lock when no timer exists; the recheck inside
            // the lock handles a concurrent disposal.
            if (filterTimer != null)
                lock (opLock)
                {
                    if (filterTimer != null)
                    {
                        filterTimer.Dispose();
                        filterTimer = null;
                    }
                }

            lock (opLock)
            {
                // Timeout.Infinite as the period makes the timer fire once, carrying the filter
                // text as its state.
                filterTimer = new Timer(OnFilterTimerCallBack, filter, SearchThrottle, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a timer thread and holds opLock for the whole pass, so no other pass can start
        /// or read the operation list meanwhile.
        /// </summary>
        void OnFilterTimerCallBack(object state)
        {
            lock (opLock)
            {
                string filterText = state as string;
                // Any refreshes still pending from an earlier filter are aborted before new ones
                // start.
                OnAbortCurrentFilter();

                // Categories with a larger ParentID are refreshed first; root categories, with
                // ParentID 0, come after any with a positive ParentID. ToList snapshots the
                // ordering before the loop starts.
                foreach (Category cat in Container.Categories.OrderByDescending(cat => cat.ParentID).ToList())
                {
                    cat.Filter = filterText;

                    // A null operation is not tracked and so is never waited on.
                    var op = cat.BeginRefresh(UIDispatcher);
                    if (op != null)
                        searchOpeartions.Add(op);
                }
                Action<string> action = new Action<string>(OnWaitFilterCompleted);
                // The wait runs through the delegate's asynchronous invocation, letting the timer
                // callback release opLock instead of blocking while the refreshes finish.
                action.BeginInvoke(filterText, new AsyncCallback(OnWaitFilterCompletedCallBack), action);
            }
        }

        void OnWaitFilterCompleted(string filter)
        {
            List<DispatcherOperation> ops;

            lock (opLock)
            {
                // The list is copied under the lock so the waits below do not hold opLock, which
                // leaves a newer timer callback free to abort these operations.
                ops = searchOpeartions.ToList<DispatcherOperation>();
            }


            foreach (var op in ops)
            {
                op.Wait();
            }
            // Any aborted operation means a newer filter pass has superseded this one, so
            // expansion is skipped.
            if (ops.Where(op => op.Status == DispatcherOperationStatus.Aborted).Count() > 0)
                return;

            // Expansion is dispatched at Background priority on the UI thread.
            UIDispatcher.BeginInvoke(new Action<string>(OnFilteringCompleted), DispatcherPriority.Background, filter);
        }

        void OnWaitFilterCompletedCallBack(IAsyncResult result)
        {
            try
            {
                var handler = (Action<string>)result.AsyncState;
                // EndInvoke rethrows any exception raised in OnWaitFilterCompleted; here it is
                // only traced.
                handler.EndInvoke(result);
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("CategoryViewModel:OnWaitFilterCompletedCallBack {0}", e));
            }
        }


        void OnFilteringCompleted(string filter)
        {
            lock (opLock)
            {
                foreach (var cat in Container.Categories.ToArray())
                {
                    // A non-blank filter expands every category that has children, while a blank
                    // or whitespace filter collapses all of them.
                    cat.IsExpanded = !String.IsNullOrWhiteSpace(filter) && cat.HasChildren;
                }
            }
        }

        /// <summary>
        /// Aborting each live operation and then waiting for it ensures none is still running when
        /// the list is cleared. The timer callback calls this while already holding opLock, which
        /// works because Monitor locks are reentrant.
        /// </summary>
        void OnAbortCurrentFilter()
        {
            lock (opLock)
            {
                foreach (var op in searchOpeartions)
                {
                    if (op.Status != DispatcherOperationStatus.Aborted && op.Status != DispatcherOperationStatus.Completed)
                    {
                        op.Abort();
                        op.Wait();
                    }
                }
                searchOpeartions.Clear();
            }
        }

        /// <summary>
        /// Keeps CurrentItem in step with the tree selection, then derives the category, profile
        /// and executable from it.
        /// </summary>
        protected override void OnSelectedItemChangedCompleted(object newItem, object oldItem)
        {
            CurrentItem = newItem as IItemBase;
            CurrentItemChange(newItem as IItemBase);
        }

        protected virtual void CurrentItemChange(IItemBase item)
        {
            try
            {

                // A null selection leaves all current values unchanged.
                if (item == null) return;

                if (item is Category)
                {
                    // Selecting a category clears the current application.
                    CurrentCategory = item as Category;
                    CurrentApplication = null;
                }
                else
                {
                    // When no profile is found, CurrentCategory keeps its previous value.
                    CurrentApplication = item.FindProfile();
                    if (CurrentApplication != null)
                        CurrentCategory = CurrentApplication.Container as Category;
                }

                if (item is Executable)
                {
                    CurrentExecutable = item as Executable;
                }
                else
                {
                    // For any other item, the executable comes from the container chain, or is
                    // null if none encloses it.
                    CurrentExecutable = item.FindExecutable();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(String.Format("CategoryViewModel:Exception in current item change {0}", e));
            }
        }

        /// <summary>
        /// Empty hook for subclasses; it is called only when CurrentApplication actually changes.
        /// </summary>
        protected virtual void CurrentApplicationChanged(ApplicationProfile newProfile, ApplicationProfile oldProfile)
        {
        }

        /// <summary>
        /// Empty hook for subclasses; it is called from the CurrentExecutable setter on a change or
        /// when the old value was null.
        /// </summary>
        protected virtual void CurrentExecutableChanged(Executable newExecutble, Executable oldExecuteable)
        {
        }

        /// <summary>
        /// Empty hook for subclasses; it is called only when CurrentCategory actually changes.
        /// </summary>
        protected virtual void CurrentCategoryChanged(Category newCategory, Category oldCategory)
        {
        }

        /// <summary>
        /// Empty hook for subclasses; it is called on every Container assignment, including the one
        /// made in the constructor.
        /// </summary>
        protected virtual void OnContainerChanaged(ApplicationContainer newContainer, ApplicationContainer oldContainer)
        {
        }
    }
}
