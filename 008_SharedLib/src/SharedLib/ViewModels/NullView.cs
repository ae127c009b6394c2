/*
 * Minimal IView holding only a DataContext. It serves as a view type argument, as in SearchField's
 * ValidateViewModelBase<NullView>.
 */
namespace SharedLib.ViewModels
{
    using SkinInterfaces;
    using SharedLib.Views;

    public sealed class NullView :
        IView
    {
        #region public properties
        public object DataContext { get; set; }
        #endregion

        public NullView()
        {

        }
    }
}
