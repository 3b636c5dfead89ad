/*
 * Gives the user's settings typed properties over the string-keyed store of
 * ApplicationSettingsBase, with one shared synchronized instance in Default. Each property reads
 * and writes the store under its own name. When nothing is stored, its DefaultSettingValue string
 * is converted to the property's type. Save first assigns every value back to itself and then lets
 * the base class write them.
 */
using System;
using System.Configuration;

namespace Valbera.Core.Properties
{
    /// <summary>
    /// The user's settings, kept by <see cref="ApplicationSettingsBase"/> in the user's configuration folder.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps this single instance so that access to its members is locked, and
        /// every reader of Default shares it.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Sets every value again before saving: Mono writes an unchanged value as empty, which would replace its
        /// default in the next run.
        /// </summary>
        public override void Save()
        {
            // Reading a value through the indexer loads it, or its default. Assigning it back
            // records it as set, so base.Save writes every property with an explicit value.
            foreach (SettingsProperty property in Properties)
                this[property.Name] = this[property.Name];
            base.Save();
        }

        /// <summary>The product's web services (blueprints, search, packages, updates, telemetry).</summary>
        [UserScopedSetting, DefaultSettingValue("http://127.0.0.1:5080/")]
        public string ServerUrl
        {
            // The indexer key is the property's own name. The object it returns is already
            // converted to the declared type from the stored text or the DefaultSettingValue
            // string, so each cast holds only while the property type and its default text agree.
            get => (string)this[nameof(ServerUrl)];
            set => this[nameof(ServerUrl)] = value;
        }

        /// <summary>The stored activation as XML; empty when there is none.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Activation
        {
            get => (string)this[nameof(Activation)];
            set => this[nameof(Activation)] = value;
        }

        /// <summary>
        /// A property with an empty default reads as an empty string, not null, until a value is
        /// saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string ClientKey
        {
            get => (string)this[nameof(ClientKey)];
            set => this[nameof(ClientKey)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool HasConsentedForCloudSkills
        {
            get => (bool)this[nameof(HasConsentedForCloudSkills)];
            set => this[nameof(HasConsentedForCloudSkills)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastVersion
        {
            get => (string)this[nameof(LastVersion)];
            set => this[nameof(LastVersion)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("2000-01-01")]
        public DateTime LastUpdated
        {
            get => (DateTime)this[nameof(LastUpdated)];
            set => this[nameof(LastUpdated)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ShownExitPitch
        {
            get => (bool)this[nameof(ShownExitPitch)];
            set => this[nameof(ShownExitPitch)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowExitFeedbackMessage
        {
            get => (bool)this[nameof(ShowExitFeedbackMessage)];
            set => this[nameof(ShowExitFeedbackMessage)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastDirectory
        {
            get => (string)this[nameof(LastDirectory)];
            set => this[nameof(LastDirectory)] = value;
        }

        /// <summary>Set when the user chose to install the newer version at the next start.</summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsNeedInstallNewVersion
        {
            get => (bool)this[nameof(IsNeedInstallNewVersion)];
            set => this[nameof(IsNeedInstallNewVersion)] = value;
        }

        /// <summary>
        /// The four window values read as 0 until a value has been written and saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double MainWindowLeft
        {
            get => (double)this[nameof(MainWindowLeft)];
            set => this[nameof(MainWindowLeft)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double MainWindowTop
        {
            get => (double)this[nameof(MainWindowTop)];
            set => this[nameof(MainWindowTop)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double MainWindowWidth
        {
            get => (double)this[nameof(MainWindowWidth)];
            set => this[nameof(MainWindowWidth)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double MainWindowHeight
        {
            get => (double)this[nameof(MainWindowHeight)];
            set => this[nameof(MainWindowHeight)] = value;
        }
    }
}
