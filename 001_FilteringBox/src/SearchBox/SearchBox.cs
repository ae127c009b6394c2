/*
 * Templated search field whose Text property is mirrored by a TextBox found in its template.
 * OnApplyTemplate binds that TextBox two-way to Text. It also wires Escape and a click on the
 * clear border to empty the box, and the binding then carries the empty string back to Text.
 * Template parts that are missing or of the wrong type are skipped, which leaves those features
 * off.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace SharedControlsLib
{
    [TemplatePart( Name = "PART_SearchTextBox", Type = typeof( TextBox ) )]
    [TemplatePart( Name = "PART_SearchClear", Type = typeof( Border ) )]
    public class SearchBox : System.Windows.Controls.Control
    {
        public static DependencyProperty TextProperty;

        static SearchBox()
        {
            TextProperty = DependencyProperty.Register( "Text", typeof( string ), typeof( SearchBox ),
                                                         new PropertyMetadata( String.Empty ) );

            // Makes WPF look up the default style keyed by the SearchBox type, which supplies the
            // template with the named parts.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata
            ( typeof( SearchBox ), new FrameworkPropertyMetadata( typeof( SearchBox ) ) );
        }

        public string Text
        {
            get { return (string)GetValue( TextProperty ); }
            set { SetValue( TextProperty, value ); }
        }

        private TextBox InternalTextBox
        {
            get;
            set;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            InternalTextBox = GetTemplateChild( "PART_SearchTextBox" ) as TextBox; ;

            if ( null != InternalTextBox )
            {
                // PropertyChanged pushes each keystroke to Text at once instead of waiting for
                // focus loss.
                InternalTextBox.SetBinding( TextBox.TextProperty, new Binding( "Text" ) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } );
                InternalTextBox.KeyUp += new KeyEventHandler( InternalTextBox_KeyUp );
            }

            Border clearButton = GetTemplateChild( "PART_SearchClear" ) as Border;

            if ( null != clearButton )
            {
                clearButton.MouseLeftButtonDown += new MouseButtonEventHandler( clear_MouseLeftButtonDown );
            }
        }


        private void InternalTextBox_KeyUp( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Escape )
            {
                ClearFilter();
            }
        }

        private void ClearFilter()
        {
            if ( null != InternalTextBox )
            {
                // Clears the TextBox rather than Text itself, so the change reaches Text through
                // the binding.
                InternalTextBox.Clear();
            }
        }

        private void clear_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            ClearFilter();
        }
    }
}    ;
