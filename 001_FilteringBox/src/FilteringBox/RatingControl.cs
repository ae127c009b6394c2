/*
 * Shows a row of star toggle buttons and keeps them in step with an integer rating. Setting
 * MaxRating rebuilds the stars. Setting Rating, by code or by clicking a star, calls ApplyRating
 * to check the stars up to that rating. A click that changes the rating also passes the new value
 * to Command when CanExecute allows it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SharedControlsLib
{
    /// <summary>
    /// Provides a star rating control
    /// </summary>
    public class RatingControl : StackPanel
    {
        public RatingControl()
        {
        }

        public static DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof( ICommand ), typeof( RatingControl ) );

        public ICommand Command
        {
            get { return (ICommand)GetValue( CommandProperty ); }
            set { SetValue( CommandProperty, value ); }
        }

        /// <summary>
        /// Defaults to 0, so no stars exist until MaxRating is set.
        /// </summary>
        public static DependencyProperty MaxRatingProperty =
            DependencyProperty.Register( "MaxRating", typeof( int ), typeof( RatingControl ),
                                          new PropertyMetadata( 0, MaxRatingValueChanged ) );

        public int MaxRating
        {
            get { return (int)GetValue( MaxRatingProperty ); }
            set { SetValue( MaxRatingProperty, value ); }
        }

        public static DependencyProperty RatingProperty =
            DependencyProperty.Register( "Rating", typeof( int ), typeof( RatingControl ),
                                          new PropertyMetadata( 0, RatingValueChanged ) );

        public int Rating
        {
            get { return (int)GetValue( RatingProperty ); }
            set { SetValue( RatingProperty, value ); }
        }

        private static void RatingValueChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            ( (RatingControl)sender ).ApplyRating();
        }

        private static void MaxRatingValueChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            ( (RatingControl)sender ).Children.Clear();

            // Each rebuild clears all stars first; a MaxRating of 0 or less leaves the panel
            // empty.
            for ( int i = 0; i < (int)e.NewValue; i++ )
            {
                ToggleButton star = new ToggleButton();

                // Constructing an Application sets Application.Current, so the template lookup
                // below also works where none has been created yet.
                if ( null == Application.Current )
                {
                    new Application();
                }

                // Merges the library's Generic.xaml into the application resources only when
                // starTemplate isn't already found there.
                if ( null == Application.Current.Resources["starTemplate"] )
                    Application.Current.Resources.MergedDictionaries.Add( Application.LoadComponent( new Uri( "SharedControlsLib;component/Themes/Generic.xaml", UriKind.Relative ) ) as ResourceDictionary );

                star.Template = Application.Current.Resources["starTemplate"] as ControlTemplate;
                star.Click += ( (RatingControl)sender ).OnChecked;

                ( (RatingControl)sender ).Children.Add( star );
            }

            ( (RatingControl)sender ).ApplyRating();
        }

        public static DependencyProperty IsRatingProperty =
            DependencyProperty.Register( "IsRating", typeof( bool ), typeof( RatingControl ),
                                          new PropertyMetadata( false, IsRatingValueChanged ) );

        public bool IsRating
        {
            get { return (bool)GetValue( IsRatingProperty ); }
            set { SetValue( IsRatingProperty, value ); }
        }

        private static void IsRatingValueChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
        }

        private void OnChecked( object sender, RoutedEventArgs e )
        {
            ToggleButton star = sender as ToggleButton;

            if ( null != star )
            {
                // Stars are 1-based: clicking the third child gives a rating of 3.
                int newRating = Children.IndexOf( star ) + 1;

                // A ToggleButton flips IsChecked before raising Click, so clicking an already
                // checked star would uncheck it; this forces it back on.
                if ( false == star.IsChecked )
                {
                    //prevent toggling off of control
                    star.IsChecked = true;
                }

                // Clicking the current rating again neither sets Rating nor runs Command. Setting
                // Rating triggers RatingValueChanged, which unchecks the stars beyond the new
                // value.
                if ( Rating != newRating )
                {
                    Rating = newRating;

                    if ( null != Command )
                    {
                        if ( Command.CanExecute( newRating ) )
                        {
                            Command.Execute( newRating );
                        }
                    }
                }                
            }   
        }

        /// <summary>
        /// Rating 0 unchecks every star; a rating above the star count checks all of them.
        /// </summary>
        internal void ApplyRating()
        {
            int rating = Rating;

            foreach ( ToggleButton child in Children )
            {
                int position = Children.IndexOf( child );

                // Example with Rating 3 and five stars: positions 0 to 2 are checked, and
                // positions 3 and 4 are unchecked.
                if ( ( position + 1 ) > rating )
                {
                    child.IsChecked = false;
                }
                else
                {
                    child.IsChecked = true;
                }
            }
        }
    }
}
