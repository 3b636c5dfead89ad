/*
 * Holds a chosen file path and the two settings for its open-file dialog. ParseValue stores the
 * path unchanged, and the config hooks copy DialogFilter and DialogTitle to and from attributes of
 * the config element.
 */
using System.Xml.Linq;

namespace Valbera.Core.Plugins.Manifests.Parameters.File
{
    /// <summary>
    /// A file path. Config attributes: DialogFilter (an open-file dialog filter), DialogTitle.
    /// </summary>
    public class FileParameter : AbstractParameter
    {
        public string FileName { get; set; }
        public string DialogFilter { get; set; }
        public string DialogTitle { get; set; }

        protected override object GetValue() => FileName;

        protected override void ParseValue(string value) => FileName = value;

        protected override void OnLoadConfig(XElement config)
        {
            // The current property values are passed to Read, so they are what Read is given when
            // it looks up each attribute.
            DialogFilter = Read(config, "DialogFilter", DialogFilter);
            DialogTitle = Read(config, "DialogTitle", DialogTitle);
        }

        protected override void OnSaveConfig(XElement config)
        {
            // A null filter or title removes its attribute instead of writing an empty one.
            config.SetAttributeValue("DialogFilter", DialogFilter);
            config.SetAttributeValue("DialogTitle", DialogTitle);
        }
    }
}
