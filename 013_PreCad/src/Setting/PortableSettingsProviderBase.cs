using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace PreCad.Setting
{
    /// <summary>
    /// A SettingsProvider that keeps user-scoped settings in one XML file in SettingsDirectory,
    /// instead of the per-user, per-version user.config. The same file serves every version of
    /// the program, so nothing has to be carried over on an upgrade. Layout:
    /// configuration/userSettings/&lt;settings class&gt;/setting[@name]/value.
    /// </summary>
    public abstract class PortableSettingsProviderBase : SettingsProvider
    {
        private const string ROOT_TAG = "configuration";
        private const string USER_SETTINGS_TAG = "userSettings";
        private const string SETTING_TAG = "setting";
        private const string NAME_ATTR = "name";
        private const string SERIALIZE_AS_ATTR = "serializeAs";
        private const string VALUE_TAG = "value";

        /// <summary>
        /// Folder of the settings file. Null or empty means the program's own folder.
        /// </summary>
        public static string? SettingsDirectory { get; set; }

        /// <summary>
        /// Name of the settings file inside SettingsDirectory.
        /// </summary>
        protected abstract string FileName { get; }

        public override string ApplicationName { get; set; } = Assembly.GetEntryAssembly()?.GetName().Name ?? "PreCad";

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        protected string GetSettingsFilePath()
        {
            var folder = string.IsNullOrEmpty(SettingsDirectory) ? AppContext.BaseDirectory : SettingsDirectory;
            return Path.Combine(folder, FileName);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            var section = GetSection(LoadDocument(), context, false);
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                // A setting absent from the file keeps SerializedValue null, so the value comes
                // from the property's DefaultSettingValue.
                var value = new SettingsPropertyValue(property);
                var stored = FindSetting(section, property.Name)?.Element(VALUE_TAG);
                if (stored != null)
                {
                    value.SerializedValue = stored.Value;
                }
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            var doc = LoadDocument();
            var section = GetSection(doc, context, true)!;
            foreach (SettingsPropertyValue value in collection)
            {
                // Application-scoped settings are read-only; their values stay in the code.
                if (value.Property.Attributes[typeof(ApplicationScopedSettingAttribute)] != null) continue;

                var setting = FindSetting(section, value.Name);
                var serialized = value.SerializedValue;
                if (serialized == null)
                {
                    // A null value is not stored, so the default applies again on the next load.
                    setting?.Remove();
                    continue;
                }
                if (setting == null)
                {
                    setting = new XElement(SETTING_TAG, new XAttribute(NAME_ATTR, value.Name));
                    section.Add(setting);
                }
                setting.SetAttributeValue(SERIALIZE_AS_ATTR, value.Property.SerializeAs.ToString());
                setting.SetElementValue(VALUE_TAG, serialized.ToString());
                value.IsDirty = false;
            }
            SaveDocument(doc);
        }

        /// <summary>
        /// Loads the settings file. A missing or unreadable file gives an empty document, so the
        /// defaults apply and the next save writes a fresh file.
        /// </summary>
        private XDocument LoadDocument()
        {
            var path = GetSettingsFilePath();
            if (File.Exists(path))
            {
                try
                {
                    var doc = XDocument.Load(path);
                    if (doc.Root?.Name == ROOT_TAG) return doc;
                }
                catch (XmlException)
                {
                }
            }
            return new XDocument(new XElement(ROOT_TAG));
        }

        private void SaveDocument(XDocument doc)
        {
            var path = GetSettingsFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            doc.Save(path);
        }

        /// <summary>
        /// The element of one settings class, named after the class (context "GroupName").
        /// </summary>
        private static XElement? GetSection(XDocument doc, SettingsContext context, bool create)
        {
            var groupName = XmlConvert.EncodeLocalName(context["GroupName"] as string ?? "Settings");
            var userSettings = doc.Root!.Element(USER_SETTINGS_TAG);
            if (userSettings == null)
            {
                if (!create) return null;
                userSettings = new XElement(USER_SETTINGS_TAG);
                doc.Root.Add(userSettings);
            }
            var section = userSettings.Element(groupName);
            if (section == null && create)
            {
                section = new XElement(groupName);
                userSettings.Add(section);
            }
            return section;
        }

        private static XElement? FindSetting(XElement? section, string name)
        {
            return section?.Elements(SETTING_TAG).FirstOrDefault(x => (string?)x.Attribute(NAME_ATTR) == name);
        }
    }
}
