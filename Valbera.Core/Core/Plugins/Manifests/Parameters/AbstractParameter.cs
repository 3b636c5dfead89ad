using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Valbera.Integration;

namespace Valbera.Core.Plugins.Manifests.Parameters
{
    /// <summary>
    /// Base of the parameter kinds. The config is an element named after the kind (&lt;Number Id="Quality" .../&gt;) with
    /// the attributes Id, Title, HelpUrl, HelpTooltip, Required, Default, ShowIf, Value and the kind's own. Default and
    /// Value hold the value's string form, which is also what the CLI's -p gives.
    /// </summary>
    public abstract class AbstractParameter : IParameter
    {
        protected static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        public string Id { get; set; }
        public string Title { get; set; }
        public string HelpUrl { get; set; }
        public string HelpTooltip { get; set; }
        public bool Required { get; set; }
        public string DefaultValue { get; set; }
        public string ShowIfExpression { get; set; }

        /// <summary>
        /// Creates the parameter of the kind the element is named after; an unknown kind gives a NotImplementedParameter.
        /// </summary>
        public static IParameter Create(XElement config)
        {
            var name = config.Name.LocalName;
            var type = typeof(AbstractParameter).Assembly.GetType($"{typeof(AbstractParameter).Namespace}.{name}.{name}Parameter") ?? typeof(NotImplemented.NotImplementedParameter);
            var parameter = (IParameter)Activator.CreateInstance(type);
            parameter.LoadConfig(config);
            return parameter;
        }

        public void LoadConfig(XElement config)
        {
            if (Id != null && (string)config.Attribute("Id") != Id)
            {
                config = config.Elements().FirstOrDefault(e => (string)e.Attribute("Id") == Id);
                if (config == null)
                {
                    return;
                }
            }
            var isFirstLoad = Id == null;
            Id = Read(config, "Id", Id);
            Title = Read(config, "Title", Title);
            HelpUrl = Read(config, "HelpUrl", HelpUrl);
            HelpTooltip = Read(config, "HelpTooltip", HelpTooltip);
            Required = Read(config, "Required", Required);
            DefaultValue = Read(config, "Default", DefaultValue);
            ShowIfExpression = Read(config, "ShowIf", ShowIfExpression);
            OnLoadConfig(config);
            var value = (string)config.Attribute("Value") ?? (isFirstLoad ? DefaultValue : null);
            if (value != null)
            {
                SetValue(value);
            }
        }

        public XElement SaveConfig()
        {
            var kind = GetType().Name;
            var config = new XElement(kind.Substring(0, kind.Length - "Parameter".Length));
            config.SetAttributeValue("Id", Id);
            config.SetAttributeValue("Title", Title);
            config.SetAttributeValue("HelpUrl", HelpUrl);
            config.SetAttributeValue("HelpTooltip", HelpTooltip);
            config.SetAttributeValue("Required", Required);
            config.SetAttributeValue("Default", DefaultValue);
            config.SetAttributeValue("ShowIf", ShowIfExpression);
            OnSaveConfig(config);
            config.SetAttributeValue("Value", FormatValue());
            return config;
        }

        public virtual void Reset(ParameterModel model)
        {
            SetValue(model[Id] ?? DefaultValue);
        }

        public void ReadValues(ParameterModel model)
        {
            var value = model[Id];
            if (value != null)
            {
                SetValue(value);
            }
        }

        public void WriteValues(ParameterModel model)
        {
            model.Dictionary[Id] = GetValue();
        }

        public virtual IEnumerable<ParameterValidationInfo> Validate() => ValidateRequired();

        public override string ToString() => FormatValue();

        /// <summary>
        /// The typed value skills read from the model.
        /// </summary>
        protected abstract object GetValue();

        /// <summary>
        /// Sets the value from its string form; null or empty gives the empty value.
        /// </summary>
        protected abstract void ParseValue(string value);

        protected virtual string FormatValue() => Convert.ToString(GetValue(), Invariant);

        protected virtual void OnLoadConfig(XElement config)
        {
        }

        protected virtual void OnSaveConfig(XElement config)
        {
        }

        /// <summary>
        /// Range check shared by the numeric kinds.
        /// </summary>
        protected IEnumerable<ParameterValidationInfo> ValidateRange(double value, double minimum, double maximum)
        {
            return ValidateRequired().Concat(value < minimum || value > maximum
                ? new[] { new ParameterValidationInfo($"'{Title ?? Id}' must be between {minimum.ToString(Invariant)} and {maximum.ToString(Invariant)}.") }
                : new ParameterValidationInfo[0]);
        }

        /// <summary>
        /// Returns the attribute converted to T, or current when the element does not have it.
        /// </summary>
        protected static T Read<T>(XElement config, string name, T current)
        {
            var attribute = config.Attribute(name);
            if (attribute == null)
            {
                return current;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.Parse(type, attribute.Value, true) : Convert.ChangeType(attribute.Value, type, Invariant));
        }

        /// <summary>
        /// Splits a compound value ("a;b;c") into its parts, padding missing ones with empty strings.
        /// </summary>
        protected static string[] SplitValue(string value, int count)
        {
            var parts = (value ?? "").Split(';');
            return Enumerable.Range(0, count).Select(i => i < parts.Length ? parts[i].Trim() : "").ToArray();
        }

        protected static double ParseDouble(string value) => string.IsNullOrEmpty(value) ? 0 : double.Parse(value, Invariant);

        private IEnumerable<ParameterValidationInfo> ValidateRequired()
        {
            if (Required && string.IsNullOrEmpty(FormatValue()))
            {
                yield return new ParameterValidationInfo($"'{Title ?? Id}' is required.");
            }
        }

        private void SetValue(object value)
        {
            var text = value is XElement config ? (string)config.Attribute("Value") ?? DefaultValue : value as string ?? Convert.ToString(value, Invariant);
            try
            {
                ParseValue(text);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw new FormatException($"'{text}' is not a valid value for '{Title ?? Id}'.", ex);
            }
        }
    }
}
