/*
 * Code-behind for a page control whose content is defined entirely in its XAML.
 */
using System.Windows;
using System.Windows.Controls;


namespace SkinBase
{
    public partial class NewsPage : UserControl
    {
        public NewsPage()
        {
            InitializeComponent();
        }
    }

}
