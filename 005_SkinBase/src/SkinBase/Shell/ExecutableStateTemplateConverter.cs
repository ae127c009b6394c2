/*
 * Turns an execution view state into a ready-made presenter. The state picks one of three template
 * keys, and the matching template from Templates.xaml is wrapped in a new ContentControl. The
 * dictionary is loaded once per converter instance, in the constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SkinBase
{
    [ValueConversion(typeof(Enum), typeof(DataTemplate))]
    public class ExecutableStateTemplateConverter : IValueConverter
    {
        private ResourceDictionary dictionary;

        public ExecutableStateTemplateConverter()
        {
            if (dictionary == null)
            {
                this.dictionary = System.Windows.Application.LoadComponent(new Uri("SkinBase;component/Resources/Templates.xaml", UriKind.Relative)) as ResourceDictionary;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string executableTemplateKey = string.Empty;
            // The value must be a boxed ContextExecutionViewState; a value of another type fails
            // the unboxing cast and throws.
            switch ((SharedLib.ContextExecutionViewState)value)
            {
                case SharedLib.ContextExecutionViewState.Initial:
                    executableTemplateKey = "ExecutableInitialTemplate";
                    break;
                case SharedLib.ContextExecutionViewState.Working:
                    executableTemplateKey = "ExecutableWorkingTemplate";
                    break;
                case SharedLib.ContextExecutionViewState.Ready:
                    executableTemplateKey = "ExecutableReadyTemplate";
                    break;
            }
            // Any other state leaves the key empty and returns Binding.DoNothing, so the target
            // keeps its current value.
            if (!string.IsNullOrWhiteSpace(executableTemplateKey))
            {
                ContentControl presenter = new ContentControl()
                {
                    ContentTemplate = this.dictionary[executableTemplateKey] as DataTemplate
                };
                // A Binding with no path binds Content to the presenter's own inherited
                // DataContext, so the template renders whatever data surrounds the presenter.
                presenter.SetBinding(ContentControl.ContentProperty, new Binding());
                return presenter;
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
