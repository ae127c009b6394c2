namespace SkinInterfaces
{
    public enum ComponentTypes
    {
        Page,
        Gadget,
        TaskBar,
    }

    /// <summary>
    /// A part of a skin that the client places into the main window according to its type.
    /// </summary>
    public interface ICustomComponent
    {
        ComponentTypes Type { get; }
    }
}
