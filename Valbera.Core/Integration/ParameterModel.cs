using System.Collections.Generic;

namespace Valbera.Integration
{
    /// <summary>The values of a skill's parameters by parameter id.</summary>
    public class ParameterModel
    {
        public ParameterModel(IDictionary<string, object> dictionary)
        {
            Dictionary = dictionary ?? new Dictionary<string, object>();
        }

        public IDictionary<string, object> Dictionary { get; }

        /// <summary>The value of a parameter; null when it has none.</summary>
        public object this[string key]
        {
            get => Dictionary.TryGetValue(key, out var value) ? value : null;
            set => Dictionary[key] = value;
        }

        /// <summary>A copy whose dictionary can be changed without changing this one.</summary>
        public ParameterModel Clone()
        {
            return new ParameterModel(new Dictionary<string, object>(Dictionary));
        }
    }
}
