/*
 * Code-behind for a XAML-defined gadget that reports itself through ICustomComponent as a gadget
 * component.
 */
using SkinInterfaces;
using System.Windows.Controls;

namespace SkinBase
{
    public partial class AEGadget : UserControl,ICustomComponent
    {

        public AEGadget()
        {
            InitializeComponent();
        }

        #region ICustomComponent Members

        /// <summary>
        /// Always returns Gadget, the category the rest of the skin uses to classify this control.
        /// </summary>
        public ComponentTypes Type
        {
            get { return ComponentTypes.Gadget; }
        }
        #endregion

    }
}
