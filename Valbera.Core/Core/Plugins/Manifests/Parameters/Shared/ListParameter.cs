/*
 * Chooses one item by Id from a list that config Item elements can replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Parameters.Shared
{
    /// <summary>
    /// Base of the kinds that pick one of their &lt;Item Id="..." Title="..."/&gt; children; the value is the item's Id.
    /// </summary>
    public abstract class ListParameter : AbstractParameter
    {
        public IEnumerable<IListParameterItem> Items { get; set; } = new List<IListParameterItem>();
        public IListParameterItem Value { get; set; }

        protected override object GetValue() => Value?.Id;

        protected override void ParseValue(string value)
        {
            // An empty value clears the choice; an Id matching no item throws FormatException.
            Value = string.IsNullOrEmpty(value) ? null : Find(value) ?? throw new FormatException();
        }

        protected override void OnLoadConfig(XElement config)
        {
            // Items are replaced only when the config has at least one Item element; otherwise the
            // current list stays.
            if (config.Elements("Item").Any())
            {
                Items = config.Elements("Item").Select(e => new ListParameterItem((string)e.Attribute("Id"), (string)e.Attribute("Title"))).ToList();
                // The chosen item belongs to the old list, so it is looked up again by Id; if the
                // new list lacks it, Value becomes null.
                Value = Value != null ? Find(Value.Id.ToString()) : null;
            }
        }

        protected override void OnSaveConfig(XElement config)
        {
            // A null Title yields a null attribute, which XElement skips, so the Title attribute
            // is left out.
            config.Add(Items.Select(e => new XElement("Item", new XAttribute("Id", e.Id), e.Title != null ? new XAttribute("Title", e.Title) : null)));
        }

        /// <summary>
        /// Ids are compared as strings, ignoring case, so "Red" finds an item with Id "red".
        /// </summary>
        private IListParameterItem Find(string id) => Items.FirstOrDefault(e => string.Equals(e.Id?.ToString(), id, StringComparison.OrdinalIgnoreCase));
    }
}
