/*
 * Keeps the activation in Settings.Default.Activation as XML. The getter deserializes the stored
 * string on every read. The setter serializes the value, or stores an empty string for null, and
 * saves the settings at once. FingerPrint is computed once per process on first use.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Valbera.Core.Properties;
using Valbera.License.Client;

namespace Valbera.Core
{
    /// <summary>The activation kept in the user's settings.</summary>
    public static class SettingsHelper
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Activation));

        /// <summary>Identifies this machine and user to the licence service.</summary>
        public static Lazy<string> FingerPrint { get; } = new Lazy<string>(() =>
        {
            // Hashes machine name, user name and processor count joined by '|', and gives 64
            // lowercase hex digits, two per SHA-256 byte. The same three values always give the
            // same print.
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName + "|" + Environment.ProcessorCount));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        });

        /// <summary>The stored activation; null when there is none. Setting it saves the settings.</summary>
        public static Activation Activation
        {
            get
            {
                var xml = Settings.Default.Activation;
                // Each read builds a new object, so changes made to it are kept only by assigning
                // it back through the setter.
                return string.IsNullOrEmpty(xml) ? null : (Activation)Serializer.Deserialize(new StringReader(xml));
            }
            set
            {
                string xml = "";
                if (value != null)
                {
                    var writer = new StringWriter();
                    Serializer.Serialize(writer, value);
                    xml = writer.ToString();
                }
                Settings.Default.Activation = xml;
                Settings.Default.Save();
            }
        }

        public static bool IsActivated()
        {
            return Activation != null;
        }

        public static void ResetActivation()
        {
            Activation = null;
        }
    }
}
