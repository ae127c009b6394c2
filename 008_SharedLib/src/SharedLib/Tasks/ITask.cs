using CoreLib.Diagnostics;

namespace SharedLib.Tasks
{
    public enum TaskType
    {
        Application,
        Script,
        Notification,
        Junction,
        ProcessOnce,
    }

    public enum ScriptTypes
    {
        Batch,
        VBSCript,
        AutoIT,
        Registry,
    }

    public interface ITask
    {
        ICoreProcessStartInfo StartInfo { get; }
        void Execute();
    }
}
