// Stand-in for UnityEngine.Localization.SmartFormat (the smart-string formatter and its persistent variables).
// The formatter only holds its sources; strings are not formatted. The persistent variables hold the group the project's
// settings define, "global-sample" with the string variable "player-name" (read by the friend request button).
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.SmartFormat
{
    public class SmartFormatter
    {
        readonly List<object> sources = new List<object> { new PersistentVariablesSource() };

        public T GetSourceExtension<T>() where T : class
        {
            foreach (var source in sources)
                if (source is T t) return t;
            return null;
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.Extensions
{
    public class PersistentVariablesSource
    {
        readonly Dictionary<string, VariablesGroupAsset> groups = new Dictionary<string, VariablesGroupAsset>
        {
            ["global-sample"] = new VariablesGroupAsset { ["player-name"] = new StringVariable() },
        };

        public VariablesGroupAsset this[string name]
        {
            get => groups[name];
            set => groups[name] = value;
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable { }

    public class StringVariable : IVariable
    {
        public string Value { get; set; } = "";
    }

    public class VariablesGroupAsset
    {
        readonly Dictionary<string, IVariable> variables = new Dictionary<string, IVariable>();

        // A missing name gives null, as the caller expects.
        public IVariable this[string name]
        {
            get => variables.TryGetValue(name, out var v) ? v : null;
            set => variables[name] = value;
        }
    }
}
