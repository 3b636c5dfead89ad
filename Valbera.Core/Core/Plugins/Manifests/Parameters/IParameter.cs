using System.Collections.Generic;
using System.Xml.Linq;
using Valbera.Integration;

namespace Valbera.Core.Plugins.Manifests.Parameters
{
    /// <summary>
    /// A skill parameter as declared by its manifest; ToString() returns the value in its string form.
    /// </summary>
    public interface IParameter
    {
        string Id { get; }
        string Title { get; }
        string HelpUrl { get; }
        string HelpTooltip { get; }
        bool Required { get; }
        string DefaultValue { get; }
        string ShowIfExpression { get; }

        /// <summary>
        /// Reads the parameter's own element, or, once the parameter has an Id, the child element with that Id.
        /// </summary>
        void LoadConfig(XElement config);
        XElement SaveConfig();
        /// <summary>
        /// Takes the model's value for the Id, or the default when the model has none.
        /// </summary>
        void Reset(ParameterModel model);
        /// <summary>
        /// Takes the model's value for the Id if it has one.
        /// </summary>
        void ReadValues(ParameterModel model);
        void WriteValues(ParameterModel model);
        IEnumerable<ParameterValidationInfo> Validate();
    }
}
