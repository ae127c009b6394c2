/*
 * XAML-defined container control that reports itself through ICustomComponent as a page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SkinLib;
using SkinInterfaces;

namespace SkinBase
{
    public partial class GadgetsHost : UserControl, ICustomComponent
    {
        public GadgetsHost()
        {
            InitializeComponent();
        }


        #region ICustomComponent Members

        /// <summary>
        /// Returns Page even though the control hosts gadgets, so it is classified as a page
        /// component.
        /// </summary>
        public ComponentTypes Type
        {
            get { return ComponentTypes.Page; }
        }

        #endregion
    }
}
