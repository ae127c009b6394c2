/*
 * Picks the item template for a mixed list of applications and categories, using two templates
 * that are loaded from the skin's Templates.xaml once, when the selector is constructed.
 */
using SharedLib.Applications;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SkinBase
{
    /// <summary>
    /// DataTemplateSelector class to select correct template.
    /// </summary>
    public class CategoryTemplateSelector : DataTemplateSelector
    {
        private DataTemplate categoryTemplate;
        private DataTemplate applicationTemplate;

        public CategoryTemplateSelector()
        {
            ResourceDictionary xamlTemplateDictionary = System.Windows.Application.LoadComponent(new Uri("SkinBase;component/Resources/Templates.xaml", UriKind.Relative)) as ResourceDictionary;
            this.applicationTemplate = xamlTemplateDictionary["ApplicationItemTemplate"] as DataTemplate;
            this.categoryTemplate = xamlTemplateDictionary["CategoryItemTemplate"] as DataTemplate;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The application check comes first, so an item of both kinds gets the application
            // template; an item of neither kind gets null.
            if (item is IApplicationProfile)
            {
                return this.applicationTemplate;
            }

            if (item is ICategory)
            {
                return this.categoryTemplate;
            }

            return null;
        }
    }
}
