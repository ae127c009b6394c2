/*
 * Abstract serializable base for tasks that start an external process. It stores the task's name,
 * type, script type, activation and trimmed data as data-contract members, and most setters raise
 * a property-change notification. The launch settings live in a CoreProcessStartInfo that is
 * created on first read and given this task as its Container. Subclasses supply Execute with an
 * optional abort handle and Terminate, and the parameterless Execute forwards to the abort-handle
 * overload with null. IsActive is NonSerialized, has no DataMember and can be set only by
 * subclasses, so it is never persisted.
 */
using System;
using System.Runtime.Serialization;
using CoreLib.Diagnostics;
using CoreLib.Threading;

namespace SharedLib.Tasks
{
    /// <summary>
    /// Defines a base class for external processes.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class TaskBase : ItemBase, ITask
    {
        #region Fields...

        private string data;
        /// <summary>
        /// Subclasses that read this field directly can still see null; going through StartInfo
        /// guarantees an instance.
        /// </summary>
        protected CoreProcessStartInfo startInfo;
        private TaskType taskType;
        private ScriptTypes scriptType;
        [NonSerialized]
        private bool isActive;
        private string taskName;
        private ActivationType activation;

        #endregion //Fields

        #region Properties...

        /// <summary>
        /// The explicit interface member goes through the lazy getter, so ITask callers also never
        /// receive null.
        /// </summary>
        ICoreProcessStartInfo ITask.StartInfo { get { return StartInfo; } }

        /// <summary>
        /// Gets or sets the task name.
        /// </summary>
        [DataMember]
        public string TaskName
        {
            get
            {
                return taskName;
            }
            set
            {
                taskName = value;
                RaisePropertyChanged(nameof(TaskName));
            }
        }

        [DataMember]
        public TaskType TaskType
        {
            get
            {
                return taskType;
            }
            set
            {
                // Unlike the other setters this one raises no PropertyChanged, so CanHide and
                // CanWait, which derive from TaskType, get no notification from here either.
                taskType = value;
            }
        }

        [DataMember]
        public ScriptTypes ScriptType
        {
            get
            {
                return scriptType;
            }
            set
            {
                scriptType = value;
                RaisePropertyChanged(nameof(ScriptType));
            }
        }

        /// <summary>
        /// Gets or sets the task data; surrounding white space is trimmed.
        /// </summary>
        [DataMember]
        public string Data
        {
            get
            {
                return data;
            }
            set
            {
                // Null and empty values are stored unchanged and anything else is trimmed: "
                // run.bat " becomes "run.bat", and a value of only spaces becomes an empty string.
                if (!string.IsNullOrEmpty(value))
                    value = value.Trim();

                data = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            protected set
            {
                isActive = value;
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        [DataMember]
        public ActivationType Activation
        {
            get
            {
                return activation;
            }
            set
            {
                activation = value;
                RaisePropertyChanged(nameof(Activation));
            }
        }

        [DataMember]
        public CoreProcessStartInfo StartInfo
        {
            get
            {
                // A null start info, including one left null by deserialization or by setting
                // null, is replaced here by a new one whose Container is this task. A value
                // assigned through the setter keeps whatever Container it already had.
                if (startInfo == null)
                    startInfo = new CoreProcessStartInfo() { Container = this };

                return startInfo;
            }
            set
            {
                startInfo = value;
                RaisePropertyChanged(nameof(StartInfo));
            }
        }

        public bool CanHide
        {
            get
            {
                // Hiding is allowed for every task type except Script and ProcessOnce; a Script
                // task gives false.
                return TaskType != TaskType.Script && TaskType != TaskType.ProcessOnce;
            }
        }

        public bool CanWait
        {
            get
            {
                // ProcessOnce is the only type that cannot be waited on.
                return TaskType != TaskType.ProcessOnce;
            }
        }
        #endregion //Properties

        #region Methods...

        public abstract void Execute(IAbortHandle abortHandle);

        public virtual void Execute()
        {
            // Null stands for no abort handle, so every override of Execute(IAbortHandle) has to
            // accept null.
            Execute(null);
        }

        public abstract void Terminate();

        #endregion //Methods
    }
}
