/*
 * Lays children out left to right in rows, wrapping when a child would overflow the width, and
 * animates each child into its slot. MeasureOverride and ArrangeOverride run the same wrapping
 * walk, so the measured rows match the arranged ones. Every child is arranged at the panel origin
 * and moved only by a TranslateTransform on its RenderTransform. The X and Y of that transform are
 * animated over _AnimationLength to the slot position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SharedControlsLib
{
    public class MouseSelectorPannel : Panel
    {
        TimeSpan _AnimationLength = TimeSpan.FromMilliseconds( 200 );

        public MouseSelectorPannel()
        {
            
        }

        protected override Size MeasureOverride( Size availableSize )
        {
            Size infiniteSize = new Size( Double.PositiveInfinity, Double.PositiveInfinity );

            double x = 0;
            double y = 0;
            double rowHeight = 0;

            foreach ( UIElement element in Children )
            {
                element.Measure( infiniteSize ); // Determine the size desired by a child

                // Example with width 100 and children 60 and 50 wide: 60 + 50 = 110 > 100, so the
                // second child starts a new row at x = 0, y = the first row's height.
                if ( ( x + element.DesiredSize.Width ) > availableSize.Width ) // wrap to next row
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }

                x += element.DesiredSize.Width;

                if ( element.DesiredSize.Height > rowHeight )
                    rowHeight = element.DesiredSize.Height;
            }
           
            y += rowHeight; //add last row height

            //return desired (available) size
            
            Size desiredSize = new Size();
            
            // On an unbounded axis the running totals x and y are reported; otherwise the panel
            // claims the whole available size on that axis.
            desiredSize.Width = ( Double.IsPositiveInfinity( availableSize.Width ) ? x : availableSize.Width );
            desiredSize.Height = ( Double.IsPositiveInfinity( availableSize.Height ) ? y : availableSize.Height );

            return desiredSize;
        }

        protected override Size ArrangeOverride( Size finalSize )
        {
            if ( null == Children || 0 == Children.Count)
                return finalSize;

            TranslateTransform offset = null;

            double x = 0;
            double y = 0;
            double rowHeight = 0;

            foreach ( UIElement element in Children )
            {
                offset = element.RenderTransform as TranslateTransform;

                // An existing TranslateTransform is reused so animations continue from its current
                // offset; any other kind of RenderTransform is replaced.
                if ( null == offset )
                {
                    element.RenderTransformOrigin = new Point( 0, 0 );
                    offset = new TranslateTransform();
                    element.RenderTransform = offset;
                }

                if ( ( x + element.DesiredSize.Width ) > finalSize.Width ) // wrap to next row
                {
                    y += rowHeight;
                    x = 0;
                    rowHeight = 0;
                }

                element.Arrange( new Rect( 0, 0, element.DesiredSize.Width, element.DesiredSize.Height ) );

                // Compose hands off from the current animated value, so a layout change mid-slide
                // continues smoothly toward the new target.
                offset.BeginAnimation( TranslateTransform.XProperty
                    , new DoubleAnimation( x, _AnimationLength )
                    , HandoffBehavior.Compose );

                offset.BeginAnimation( TranslateTransform.YProperty
                    , new DoubleAnimation( y, _AnimationLength )
                    , HandoffBehavior.Compose );

                x = x + element.DesiredSize.Width;

                if ( element.DesiredSize.Height > rowHeight )
                    rowHeight = element.DesiredSize.Height;
            }

            return finalSize;
        }
    }
}
