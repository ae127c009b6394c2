using System.Windows.Controls;

namespace SharedControlsLib
{
    /// <summary>
    /// Tree of categories and their applications; the items are shown with the owner's ItemTemplateSelector.
    /// </summary>
    public class CategoriesTree : TreeView
    {
    }
}
