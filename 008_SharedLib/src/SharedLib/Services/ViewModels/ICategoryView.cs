namespace SharedLib.Services.ViewModels
{
    /// <summary>
    /// A view model that browses the application catalogue by category.
    /// </summary>
    public interface ICategoryView
    {
    }
}
