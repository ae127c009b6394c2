using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SharedControlsLib
{
    /// <summary>
    /// Represents a content control that slides into view
    /// </summary>
    public class SlideInControl : ContentControl
    {
        /// <summary>
        /// Instantiates a new instance of the SlideInControl
        /// </summary>
        public SlideInControl()
        {
            // ActualWidth and ActualHeight are only known once loaded, so the off-screen start
            // position is set then.
            Loaded += new RoutedEventHandler( OnLoaded );
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is expanded
        /// </summary>
        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Gets or sets if slider is expanded" )]
        public bool IsExpanded
        {
            get { return (bool)GetValue( IsExpandedProperty ); }
            set { SetValue( IsExpandedProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the control's animation duration
        /// </summary>
        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Animation Duration" )]
        public double AnimationDuration
        {
            // Milliseconds. Default 500.
            get { return (double)GetValue( AnimationDurationProperty ); }
            set { SetValue( AnimationDurationProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the animation's acceleration
        /// </summary>
        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Acceleration Ratio" )]
        public double Acceleration
        {
            // Acceleration and Deceleration go straight to DoubleAnimation. Each must be 0 to 1,
            // with a sum of at most 1.
            get { return (double)GetValue( AccelerationProperty ); }
            set { SetValue( AccelerationProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the animation's deceleration
        /// </summary>
        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Deceleration Ratio" )]
        public double Deceleration
        {
            get { return (double)GetValue( DecelerationProperty ); }
            set { SetValue( DecelerationProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the expand animation's delay
        /// </summary>
        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Expand Delay" )]
        public double ExpandAnimationDelay
        {
            // Milliseconds, default 0. Used only when above 0.
            get { return (double)GetValue( ExpandAnimationDelayProperty ); }
            set { SetValue( ExpandAnimationDelayProperty, value ); }
        }

        /// <summary>
        /// Gets or sets the collapse animation's delay
        /// </summary>
        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Collapse Delay" )]
        public double CollapseAnimationDelay
        {
            get { return (double)GetValue( CollapseAnimationDelayProperty ); }
            set { SetValue( CollapseAnimationDelayProperty, value ); }
        }

        [System.ComponentModel.Category( "Animation" ), System.ComponentModel.Description( "Docking Position" )]
        public Dock DockingPosition
        {
            get
            {
                return (Dock)this.GetValue( DockingPositionProperty );
            }
            set
            {
                this.SetValue( DockingPositionProperty, value );
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the animation is animating
        /// </summary>
        private bool IsAnimating
        {
            // True from the start of InAnimate or OutAnimate until that animation completes. It
            // skips delays and shortens the duration when a slide is interrupted.
            get;
            set;
        }

        /// <summary>
        /// Animates the control into view
        /// </summary>
        /// <param name="onRender">Indicates whether the animation is being called
        /// as a result of a render action</param>
        private void InAnimate( bool onRender = false )
        {
            // Read before being set, so the checks below see whether a slide was already running.
            bool isAnimating = IsAnimating;

            IsAnimating = true;

            // Unhooks the previous animation so a late Completed from it does not clear
            // IsAnimating during the new slide. The field starts as an unused animation so this
            // also works on the first call.
            this.animation.Completed -= new EventHandler( OnAnimationCompleted );

            this.animation = new DoubleAnimation();

            this.animation.Completed += new EventHandler( OnAnimationCompleted );

            this.animation.To = 0;
            this.animation.DecelerationRatio = this.Deceleration;
            this.animation.AccelerationRatio = this.Acceleration;
            // An interrupted slide uses Duration.Automatic, which a DoubleAnimation resolves to
            // one second, not AnimationDuration.
            this.animation.Duration = ( isAnimating ? Duration.Automatic :
                                            new Duration( TimeSpan.FromMilliseconds( this.AnimationDuration ) ) );

            // Horizontal docks slide on X, vertical ones on Y. Starting from the current rendered
            // offset lets a reversal pick up mid-slide.
            if ( this.DockingPosition == Dock.Left | this.DockingPosition == Dock.Right )
                this.animation.From = this.RenderTransform.Value.OffsetX;
            else
                this.animation.From = this.RenderTransform.Value.OffsetY;

            // The delay applies only to a fresh expand from IsExpanded. It is skipped when
            // interrupting a slide or reacting to a resize.
            if ( this.ExpandAnimationDelay > 0 && !isAnimating && !onRender )
            {
                this.animation.BeginTime = TimeSpan.FromMilliseconds( this.ExpandAnimationDelay );
            }

            // A new transform seeded with the current offset replaces the old one, so the old
            // animation stops applying and the new one starts from the same spot.
            TranslateTransform transform = new TranslateTransform( this.RenderTransform.Value.OffsetX,
                                                                    this.RenderTransform.Value.OffsetY );
            this.RenderTransform = transform;

            if ( this.DockingPosition == Dock.Right | this.DockingPosition == Dock.Left )
                transform.BeginAnimation( TranslateTransform.XProperty, this.animation );
            else
                transform.BeginAnimation( TranslateTransform.YProperty, this.animation );
        }

        /// <summary>
        /// Animates the control out of view
        /// </summary>
        /// <param name="onRender">Indicates whether the animation is being called
        /// as a result of a render action</param>
        private void OutAnimate( bool onRender = false )
        {
            bool isAnimating = IsAnimating;

            IsAnimating = true;

            this.animation.Completed -= new EventHandler( OnAnimationCompleted );

            this.animation = new DoubleAnimation();

            this.animation.Completed += new EventHandler( OnAnimationCompleted );

            double width = this.ActualWidth;
            double height = this.ActualHeight;
            // A null From starts from the property's current value, which is the seeded offset.
            this.animation.From = null;
            this.animation.Duration = ( isAnimating ? Duration.Automatic :
                                            new Duration( TimeSpan.FromMilliseconds( this.AnimationDuration ) ) );
            this.animation.DecelerationRatio = this.Deceleration;
            this.animation.AccelerationRatio = this.Acceleration;
            // The target is one full size past the docked edge. Docked Left with ActualWidth 300
            // slides to -300, and Right slides to +300.
            if ( this.DockingPosition == Dock.Left )
                this.animation.To = -width;
            else if ( this.DockingPosition == Dock.Right )
                this.animation.To = width;
            else if ( this.DockingPosition == Dock.Top )
                this.animation.To = -height;
            else if ( this.DockingPosition == Dock.Bottom )
                this.animation.To = height;

            if ( this.CollapseAnimationDelay > 0 && !isAnimating && !onRender )
            {
                this.animation.BeginTime = TimeSpan.FromMilliseconds( this.CollapseAnimationDelay );
            }

            TranslateTransform transform = new TranslateTransform( this.RenderTransform.Value.OffsetX,
                                                                    this.RenderTransform.Value.OffsetY );
            this.RenderTransform = transform;

            if ( this.DockingPosition == Dock.Right | this.DockingPosition == Dock.Left )
                transform.BeginAnimation( TranslateTransform.XProperty, this.animation );
            else
                transform.BeginAnimation( TranslateTransform.YProperty, this.animation );
        }

        /// <summary>
        /// Indicates the animation has been completed
        /// </summary>
        /// <param name="sender">Object where the event handler is attached</param>
        /// <param name="e">Event data</param>
        private void OnAnimationCompleted( object sender, EventArgs e )
        {
            System.Diagnostics.Trace.WriteLine( "OnAnimationCompleted" );
            // Completion of any slide re-enables delays and the full duration for the next one.
            IsAnimating = false;
        }

        /// <summary>
        /// Invoked when control is loaded
        /// </summary>
        /// <param name="sender">Object where the event handler is attached</param>
        /// <param name="e">Event data</param>
        private void OnLoaded( object sender, RoutedEventArgs e )
        {
            // Only a collapsed control is moved off-screen. An expanded one keeps a zero offset.
            if ( !this.IsExpanded )
            {
                if ( this.DockingPosition == Dock.Left )
                    this.RenderTransform = new TranslateTransform( -this.ActualWidth, 0 );
                else if ( this.DockingPosition == Dock.Right )
                    this.RenderTransform = new TranslateTransform( this.ActualWidth, 0 );
                else if ( this.DockingPosition == Dock.Top )
                    this.RenderTransform = new TranslateTransform( 0, -this.ActualHeight );
                else if ( this.DockingPosition == Dock.Bottom )
                    this.RenderTransform = new TranslateTransform( 0, this.ActualHeight );
            }
        }

        /// <summary>
        /// Invoked when <see cref="SlideInControl.IsExpandedProperty"/> has changed
        /// </summary>
        /// <param name="sender">Object where the event handler is attached</param>
        /// <param name="e">Event data</param>
        private static void OnIsExpandedChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            try
            {
                bool newValue = (bool)e.NewValue;
                bool oldValue = (bool)e.OldValue;

                // Property callbacks fire only on a real change, so the else branch is the
                // true-to-false collapse.
                if ( newValue & !oldValue )
                {
                    ( (SlideInControl)sender ).InAnimate();
                }
                else
                {
                    ( (SlideInControl)sender ).OutAnimate();
                }
            }
            catch ( Exception ex )
            {
                // Failures, such as invalid acceleration ratios, are traced instead of thrown from
                // the property setter.
                System.Diagnostics.Trace.WriteLine( string.Format( "SlideInControl:{0}", ex.ToString() ) );
            }
        }

        /// <summary>
        /// Invoked when <see cref="SlideInControl.DockingPositionProperty"/> has changed
        /// </summary>
        /// <param name="sender">Object where the event handler is attached</param>
        /// <param name="e">Event data</param>
        private static void OnDockingPositionChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {

        }

        /// <summary>
        /// Invoked when content has changed
        /// </summary>
        /// <param name="oldContent">Old content</param>
        /// <param name="newContent">New content</param>
        protected override void OnContentChanged( object oldContent, object newContent )
        {
            base.OnContentChanged( oldContent, newContent );

            DependencyObject newObject = newContent as DependencyObject;

            if ( newObject != null )
            {
                // Content can look up its slider through ParentSlider. The old content's value is
                // cleared so it no longer points here.
                newObject.SetValue( ParentSliderProperty, this );
            }

            DependencyObject oldObject = oldContent as DependencyObject;

            if ( oldObject != null )
            {
                oldObject.SetValue( ParentSliderProperty, null );
            }
        }

        protected override void OnRenderSizeChanged( SizeChangedInfo sizeInfo )
        {
            base.OnRenderSizeChanged( sizeInfo );

            // & binds tighter than |, so this reads as (horizontal dock and width changed) or
            // (vertical dock and height changed).
            if ( ( this.DockingPosition == Dock.Left | this.DockingPosition == Dock.Right ) & sizeInfo.WidthChanged |
                   ( this.DockingPosition == Dock.Top | this.DockingPosition == Dock.Bottom ) & sizeInfo.HeightChanged )
            {
                // Re-running the slide with onRender true recomputes the off-screen offset for the
                // new size, with no delay.
                if ( this.IsExpanded )
                {
                    this.InAnimate( true );
                }
                else
                {
                    this.OutAnimate( true );
                }
            }
        }

        #region Dependency Properties
        /// <summary>
        /// Represents <see cref="SlideInControl.IsExpanded"/>
        /// </summary>
        public static DependencyProperty IsExpandedProperty =
                                DependencyProperty.Register( "IsExpanded", typeof( bool ), typeof( SlideInControl ),
                                new PropertyMetadata( true, OnIsExpandedChanged ) );

        /// <summary>
        /// Represents <see cref="SlideInControl.DockingPosition"/>
        /// </summary>
        public static DependencyProperty DockingPositionProperty =
                                DependencyProperty.Register( "DockingPosition", typeof( Dock ), typeof( SlideInControl ),
                                new PropertyMetadata( Dock.Right, OnDockingPositionChanged ) );

        /// <summary>
        /// Represents the slider that holds a content element
        /// </summary>
        public static DependencyProperty ParentSliderProperty =
                                DependencyProperty.Register( "ParentSlider", typeof( SlideInControl ), typeof( SlideInControl ) );

        /// <summary>
        /// Represents <see cref="SlideInControl.AnimationDuration"/>
        /// </summary>
        public static DependencyProperty AnimationDurationProperty =
                                DependencyProperty.Register( "AnimationDuration", typeof( double ), typeof( SlideInControl ),
                                new PropertyMetadata( 500.0 ) );

        /// <summary>
        /// Represents <see cref="SlideInControl.Acceleration"/>
        /// </summary>
        public static DependencyProperty AccelerationProperty =
                                DependencyProperty.Register( "Acceleration", typeof( double ), typeof( SlideInControl ),
                                new PropertyMetadata( 0.0 ) );

        /// <summary>
        /// Represents <see cref="SlideInControl.Deceleration"/>
        /// </summary>
        public static DependencyProperty DecelerationProperty =
                                DependencyProperty.Register( "Deceleration", typeof( double ), typeof( SlideInControl ),
                                new PropertyMetadata( 0.0 ) );

        /// <summary>
        /// Represents <see cref="SlideInControl.ExpandAnimationDelay"/>
        /// </summary>
        public static DependencyProperty ExpandAnimationDelayProperty =
                                DependencyProperty.Register( "ExpandAnimationDelay", typeof( double ),
                                typeof( SlideInControl ), new PropertyMetadata( 0.0 ) );

        /// <summary>
        /// Represents <see cref="SlideInControl.CollapseAnimationDelay"/>
        /// </summary>
        public static DependencyProperty CollapseAnimationDelayProperty =
                                DependencyProperty.Register( "CollapseAnimationDelay", typeof( double ),
                                typeof( SlideInControl ), new PropertyMetadata( 0.0 ) );

        #endregion

        #region private fields

        /// <summary>
        /// Represents the double animation used to slide the control
        /// </summary>
        private System.Windows.Media.Animation.DoubleAnimation animation =
                                                        new System.Windows.Media.Animation.DoubleAnimation();
        #endregion
    } //end public class SlideInControl : ContentControl
}
