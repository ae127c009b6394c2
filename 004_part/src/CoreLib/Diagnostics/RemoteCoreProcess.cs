using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace CoreLib.Diagnostics
{
    [Serializable]
    [DataContract]
    public class RemoteCoreProcess : CoreProcess, IRemoteCoreProcess
    {
        [NonSerialized]
        private SharedLib.Dispatcher.IMessageDispatcher dispatcher;

        public RemoteCoreProcess(Process process)
            : this(process, false)
        {

        }

        internal RemoteCoreProcess(Process process, bool getParent = false, int parentId = -1)
            : base(process, getParent, parentId)
        {

        }

        public SharedLib.Dispatcher.IMessageDispatcher Dispatcher
        {
            get { return dispatcher; }
            set {  dispatcher = value; }
        }

        /// <summary>
        /// Gets the main module of a process.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override ICoreProcessModule MainModule
        {
            get
            {
                if (mainModule == null && Dispatcher != null && Dispatcher.IsValid)
                {
                    mainModule = CoreProcess.GetModuleInfo(Id, Dispatcher);
                }

                return mainModule;
            }
        }

        public override bool IsAccessible
        {
            get { return false; }
        }

        public override void Kill()
        {
            CoreProcess.Kill(Id, Dispatcher);
        }

        public override void Kill(bool force)
        {
            CoreProcess.Kill(Id, Dispatcher);
        }
    }
}
