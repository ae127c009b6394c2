using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

using CoreLib.Xml;

namespace SharedLib.Management
{
    [Serializable]
    [DataContract]
    public class VariableBase : ItemBase, IVariable
    {
        private string value;
        private string name;
        private ModuleScopes scope;

        [DataMember]
        public string Name
        {
            get { return name; }
            set
            {
                if (!string.IsNullOrEmpty(value)) { value = value.Trim(); }
                name = value; RaisePropertyChanged("Name");
            }
        }

        [DataMember]
        public string Value
        {
            get { return value; }
            set
            {
                if (!string.IsNullOrEmpty(value)) { value = value.Trim(); }
                this.value = value; RaisePropertyChanged("Value");
                RaisePropertyChanged("ExpandedValue");
            }
        }

        [DataMember]
        public ModuleScopes Scope
        {
            get { return scope; }
            set { scope = value; RaisePropertyChanged("Scope"); }
        }

        [DataMember]
        public string FullName
        {
            get
            {
                if (this.Name != null)
                {
                    string name = Name;
                    if (!name.StartsWith("%")) { name = "%" + name; }
                    if (!name.EndsWith("%")) { name = name + "%"; }
                    return name;
                }
                return Name;
            }
            private set { }
        }

        public VariableBase() { }
    }

    [Serializable]
    [DataContract]
    public class Variable : VariableBase
    {
        public string ExpandedValue
        {
            get { return Environment.ExpandEnvironmentVariables(Value); }
        }

        public void Set(bool expand)
        {
            if (expand)
            {
                Environment.SetEnvironmentVariable(Name, Environment.ExpandEnvironmentVariables(Value));
            }
            else
            {
                Environment.SetEnvironmentVariable(Name, Value);
            }
            RaisePropertyChanged("ExpandedValue");
        }

        public void Reset()
        {
            Environment.SetEnvironmentVariable(Name, string.Empty);
            RaisePropertyChanged("ExpandedValue");
        }

        #region Static

        public static bool HasVariable(string value)
        {
            int idx = value.IndexOf('%');
            int idxend = value.IndexOf('%', idx + 1);
            return (idx == -1 || idxend == -1) ? false : true;
        }
        public static string GetVariableName(string value)
        {
            int idx = value.IndexOf('%');
            int idxend = value.IndexOf('%', idx + 1);
            return (idx == -1 || idxend == -1) ? string.Empty : value.Substring(idx, (idxend - idx) + 1);
        }

        public static string GetVariableString(string variableString, IEnumerable<Variable> variablesList)
        {
            if (HasVariable(variableString))
            {
                if (variablesList.Count() == 0)
                    return variableString;
                foreach (Variable var in variablesList)
                    variableString = variableString.Replace(var.FullName, var.Value);
                return variableString;
            }
            else
                return variableString;
        }
        public static Variable FindVariable(IList<Variable> variablesList, string variableName)
        {
            foreach (Variable var in variablesList)
            {
                if (string.Compare(var.Name, variableName, true) == 0)
                    return var;
            }
            return null;
        }

        public static List<Variable> FindVariables(IList<Variable> variablesList, string variableName)
        {

            if (variablesList != null)
            {
                List<Variable> vars = new List<Variable>();
                foreach (Variable var in variablesList)
                {
                    if (string.Compare(var.Name, variableName, true) == 0)
                        vars.Add(var);
                }
                return vars;
            }
            else
                throw new NullReferenceException("Variables list.");
        }

        #endregion
    }
}
