/*
 * Turns mouse movement into selection: on each move over the list, the first item whose generated
 * container reports IsMouseOver becomes SelectedItem, and that container's Canvas.ZIndex is raised
 * to the item count.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;

namespace SharedControlsLib
{
    public class MouseMoveSelectorListBox : ListBox
    {
        public MouseMoveSelectorListBox()
        {
            
        }

        protected override void OnMouseMove( MouseEventArgs e )
        {
            if ( null == Items || 0 == Items.Count )
                return;

            foreach ( object item in Items )
            {
                FrameworkElement element =
                    ItemContainerGenerator.ContainerFromItem( item ) as FrameworkElement;

                // Items without a generated container, such as virtualized items off screen, give
                // null and are skipped.
                if ( null != element && element.IsMouseOver )
                {
                    //move to forefront
                    element.SetValue( Canvas.ZIndexProperty, Items.Count );

                    SelectedItem = item;

                    return;
                }
            }
        }
    }
}
