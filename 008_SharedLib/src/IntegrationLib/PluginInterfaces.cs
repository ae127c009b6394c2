namespace IntegrationLib
{
    /// <summary>
    /// Settings of a plugin; implementations are serializable, since they are stored with the licence profiles.
    /// </summary>
    public interface IPluginSettings
    {
    }

    /// <summary>
    /// A plugin that has settings of its own.
    /// </summary>
    public interface IConfigurablePlugin
    {
        IPluginSettings GetSettingsInstance();
    }

    /// <summary>
    /// A licence (key or account) of an application, handed out by a licence manager plugin.
    /// </summary>
    public interface IApplicationLicense
    {
    }

    /// <summary>
    /// A plugin that manages the licences of a licence profile.
    /// </summary>
    public interface ILicenseManagerPlugin
    {
    }
}
