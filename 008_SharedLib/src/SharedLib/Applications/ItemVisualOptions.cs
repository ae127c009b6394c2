using System;

namespace SharedLib.Applications
{
    public interface IItemVisualOptions
    {
        string Caption { get; }
        bool Accessible { get; }
        byte[] ImageData { get; }
    }

    public interface IHasVisualOptions
    {
        IItemVisualOptions VisualOptions { get; }
    }

    /// <summary>
    /// How an item shows to the user: caption, image and whether it is reachable.
    /// </summary>
    [Serializable]
    public class ItemVisualOptions : ItemBase, IItemVisualOptions
    {
        private string caption;
        private bool accessible;
        private byte[] imageData;

        public string Caption
        {
            get { return caption; }
            set { caption = value; RaisePropertyChanged("Caption"); }
        }

        public bool Accessible
        {
            get { return accessible; }
            set { accessible = value; RaisePropertyChanged("Accessible"); }
        }

        public byte[] ImageData
        {
            get { return imageData; }
            set { imageData = value; RaisePropertyChanged("ImageData"); }
        }
    }
}
