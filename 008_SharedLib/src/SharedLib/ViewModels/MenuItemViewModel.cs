/*
 * A bindable menu entry holding header, shortcut, icon, check and separator flags and an optional
 * command. It also has a child collection that forms the menu tree. Children and the
 * ListCollectionView over them are created on first read. The collection is registered with WPF's
 * BindingOperations under a private lock, so bindings can follow changes made from other threads.
 * When no CommandParameter is set, the item passes itself to its command. The explicit
 * IMenuItemViewModel.Children exposes the same collection, which is what the extension helpers
 * walk when raising CanExecuteChanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using SkinInterfaces;

namespace SharedLib.ViewModels
{
    public class MenuItemViewModel: ViewModel, IMenuItemViewModel
    {
        /// <summary>
        /// Lock handed to EnableCollectionSynchronization. WPF takes it when accessing Children,
        /// and code changing Children off the UI thread should hold it as well.
        /// </summary>
        object opLock = new object();
        public MenuItemViewModel()
        {

        }

        public MenuItemViewModel(string header)
        {
            this.Header = header;
        }

        int id;
        [IgnorePropertyModification()]
        public int Id
        {
            get { return this.id; }
            set { this.SetProperty(ref this.id, value, nameof(Id)); }
        }

        private int? parentId;
        [IgnorePropertyModification()]
        public int? ParentId
        {
            get { return this.parentId; }
            set { this.SetProperty(ref this.parentId, value, nameof(ParentId)); }
        }

        string header;
        [IgnorePropertyModification()]
        public string Header
        {
            get { return this.header; }
            set { this.SetProperty(ref this.header, value, nameof(Header)); }
        }

        string shortcut;
        [IgnorePropertyModification()]
        public string Shortcut
        {
            get { return this.shortcut; }
            set { this.SetProperty(ref this.shortcut, value, nameof(Shortcut)); }
        }

        ObservableCollection<IMenuItemViewModel> children;
        [IgnorePropertyModification()]
        public ObservableCollection<IMenuItemViewModel> Children
        {
            get
            {
                // The collection is created once and registered in the same step, so the first
                // instance bindings see is already synchronized.
                if (this.children == null)
                {
                    this.children = new ObservableCollection<IMenuItemViewModel>();
                    BindingOperations.EnableCollectionSynchronization(this.children, this.opLock);
                }
                return this.children;
            }
            private set
            {
                // Unregisters the old collection before registering the new one with the same
                // lock. A null value leaves no collection registered.
                if (this.children != null)
                {
                    BindingOperations.DisableCollectionSynchronization(this.children);
                }
                if (value != null)
                {
                    BindingOperations.EnableCollectionSynchronization(value, this.opLock);
                }
                this.SetProperty(ref this.children, value, nameof(Children));
            }
        }

        ListCollectionView collectionView;
        [IgnorePropertyModification()]
        public ListCollectionView ChildrenView
        {
            get
            {
                // Built once over Children, creating that collection first if needed, and then
                // kept.
                if (this.collectionView == null)
                {
                    this.collectionView = new ListCollectionView(Children);
                }
                return this.collectionView;
            }

            set
            {
                this.SetProperty(ref this.collectionView, value, nameof(ChildrenView));
            }
        }

        string iconResource;
        [IgnorePropertyModification()]
        public string IconResource
        {
            get { return this.iconResource; }
            set { this.SetProperty(ref this.iconResource, value, nameof(IconResource)); }
        }

        IExecutionChangedAwareCommand command;
        [IgnorePropertyModification()]
        public IExecutionChangedAwareCommand Command
        {
            get { return this.command; }
            set { this.SetProperty(ref this.command, value, nameof(Command)); }
        }

        object commandParameter;
        [IgnorePropertyModification()]
        public object CommandParameter
        {
            get
            {
                // With no parameter set, the item itself is the command parameter, so handlers
                // receive the clicked entry. Setting null restores this behaviour.
                if (this.commandParameter == null)
                {
                    return this;
                }
                return this.commandParameter;
            }
            set { this.SetProperty(ref this.commandParameter, value, nameof(CommandParameter)); }
        }

        bool isCheckable;        
        [IgnorePropertyModification()]
        public bool IsCheckable
        {
            get { return this.isCheckable; }
            set { this.SetProperty(ref this.isCheckable, value, nameof(IsCheckable)); }
        }

        bool isChecked;
        [IgnorePropertyModification()]
        public bool IsChecked
        {
            get { return this.isChecked; }
            set { this.SetProperty(ref this.isChecked, value, nameof(IsChecked)); }
        }

        bool isSeperator;
        [IgnorePropertyModification()]
        public bool IsSeperator
        {
            get { return this.isSeperator; }
            set { this.SetProperty(ref this.isSeperator, value, nameof(IsSeperator)); }
        }

        bool isVectorIcon;
        [IgnorePropertyModification()]
        public bool IsVectorIcon
        {
            get { return this.isVectorIcon; }
            set { this.SetProperty(ref this.isVectorIcon, value, nameof(IsVectorIcon)); }
        }


        bool cantExecuteHide;
        [IgnorePropertyModification()]
        public bool CantExecuteHide
        {
            get { return this.cantExecuteHide; }
            set { this.SetProperty(ref this.cantExecuteHide, value, nameof(CantExecuteHide)); }
        }

        /// <summary>
        /// Interface view of Children as a plain sequence, returning the same lazily created
        /// collection.
        /// </summary>
        IEnumerable<IMenuItemViewModel> IMenuItemViewModel.Children
        {
            get
            {
                return this.Children;
            }
        }

        protected override void OnRefresh()
        {
            // Refreshes the child view after the base refresh, creating the view if it does not
            // exist yet.
            base.OnRefresh();
            this.ChildrenView.Refresh();
        }
    }
}
