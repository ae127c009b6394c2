namespace SharedLib
{
    /// <summary>
    /// When an item comes into effect.
    /// </summary>
    public enum ActivationType
    {
        None,
        OnLogin,
    }
}
