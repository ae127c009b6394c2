/*
 * StackPanel that gives each child an equal share of the available width before the normal
 * stacking measure.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharedControlsLib
{
    public class StrechingStackPanel : System.Windows.Controls.StackPanel
    {
        protected override Size MeasureOverride( Size constraint )
        {
            var childCount = VisualChildrenCount;
            // Example: a width of 300 with three children gives 300 / 3 - 2 = 98, which is also
            // set as each child's MaxWidth; a zero width gives 0.
            var childWidth = constraint.Width > 0 ? System.Math.Max( 0, constraint.Width / childCount - 2 ) : 0;
            var childConstraint = new Size( childWidth, constraint.Height );

            foreach ( FrameworkElement child in Children )
            {
                child.Measure( childConstraint );
                child.MaxWidth = childWidth;
                child.UpdateLayout();
            }

            return base.MeasureOverride( constraint );
        }
    }
}
