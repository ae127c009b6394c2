namespace SharedLib.Container
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SharedLib.Applications;

    public enum ContainerItemEventType
    {
        Add,
        Remove,
        Replace,
        Unassign
    }

    /// <summary>
    /// A change of the items of a container; <see cref="NewItems"/> holds the affected item for every action.
    /// </summary>
    [Serializable]
    public class ContainerItemEventArgs : EventArgs
    {
        public ContainerItemEventArgs(ContainerItemEventType action, IList newItems, IList oldItems)
        {
            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
        }

        public ContainerItemEventType Action { get; }

        public IList NewItems { get; }

        public IList OldItems { get; }
    }

    public interface IApplicationContainer
    {
        IEnumerable<ICategory> Categories { get; }
        IEnumerable<IApplicationProfile> Applications { get; }
        ICategory FindCategory(int id);
        IApplicationProfile FindApplication(int id);
    }

    /// <summary>
    /// A user's rating of an application.
    /// </summary>
    [Serializable]
    public class Rating
    {
        public int ApplicationId { get; set; }

        public int Value { get; set; }
    }

    /// <summary>
    /// A catalogue of shared items that reports each added, replaced, removed or unassigned item.
    /// </summary>
    [Serializable]
    public abstract class ContainerBase : ItemBase
    {
        [field: NonSerialized]
        public event EventHandler<ContainerItemEventArgs> ItemsEvent;

        protected void RaiseItemsEvent(object newItem, object oldItem, ContainerItemEventType action)
        {
            ItemsEvent?.Invoke(this, new ContainerItemEventArgs(action,
                new List<object> { newItem },
                oldItem == null ? new List<object>() : new List<object> { oldItem }));
        }

        /// <summary>
        /// Rebuilds the links between the items (after loading).
        /// </summary>
        public abstract void Restruct();

        /// <summary>
        /// Refreshes the views of the items.
        /// </summary>
        public abstract void Refresh();
    }
}
