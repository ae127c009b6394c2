/*
 * Code-behind for a user control whose visuals are defined in its paired XAML; the constructor
 * only loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SharedControlsLib
{
    /// <summary>
    /// Interaction logic for CircularProgressControl.xaml
    /// </summary>
    public partial class CircularProgressControl : UserControl
    {
        public CircularProgressControl()
        {
            this.InitializeComponent();
        }

    }
}
