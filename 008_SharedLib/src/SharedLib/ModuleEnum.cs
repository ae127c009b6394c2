namespace SharedLib
{
    public enum ModuleEnum
    {
        Unknown,
        Client,
        Server,
        Manager,
    }

    public interface IApplicationModule
    {
        ModuleEnum ModuleType { get; set; }
        string ModuleVersion { get; set; }
        string FileName { get; set; }
    }
}
