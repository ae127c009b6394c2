namespace SharedLib.Management
{
    public enum ModuleScopes
    {
        Global,
        Client,
        Server,
        Manager,
    }

    public enum HostState
    {
        Unknown,
        Offline,
        Online,
    }

    public interface IVariable
    {
        string Name { get; set; }
        string Value { get; set; }
        ModuleScopes Scope { get; set; }
    }
}
