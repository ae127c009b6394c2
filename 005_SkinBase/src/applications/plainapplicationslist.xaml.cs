/*
 * Code-behind for a list control whose layout lives entirely in its XAML.
 */
using System.Windows.Controls;


namespace SkinBase
{
    public partial class PlainApplicationsList : UserControl
    {
        public PlainApplicationsList()
        {
            InitializeComponent();
        }
    }
}
