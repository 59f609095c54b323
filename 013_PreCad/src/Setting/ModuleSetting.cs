using System.Globalization;
using System.IO;
using System.Xml.Linq;
using CadMath2D;

namespace PreCad.Setting
{
    /// <summary>
    /// Settings of one plug-in: named values kept as invariant-culture strings and stored in
    /// module.setting inside the plug-in's setting folder. A key that is missing or cannot be
    /// parsed as the requested type gives the caller's default.
    /// </summary>
    public class ModuleSetting
    {
        private const string ROOT_TAG = "moduleSetting";
        private const string ITEM_TAG = "item";
        private const string KEY_ATTR = "key";
        private const string VALUE_ATTR = "value";

        private readonly Dictionary<string, string> mValues = new();

        public bool GetBoolean(string key, bool defaultValue)
        {
            return mValues.TryGetValue(key, out var s) && bool.TryParse(s, out var v) ? v : defaultValue;
        }

        public void PutBoolean(string key, bool value)
        {
            mValues[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public int GetInt(string key, int defaultValue)
        {
            return mValues.TryGetValue(key, out var s)
                && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        }

        public void PutInt(string key, int value)
        {
            mValues[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        public double GetDouble(string key, double defaultValue)
        {
            return mValues.TryGetValue(key, out var s) && TryParseDouble(s, out var v) ? v : defaultValue;
        }

        public void PutDouble(string key, double value)
        {
            mValues[key] = value.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A point is stored as "x,y".
        /// </summary>
        public CadPoint GetPoint(string key, CadPoint defaultValue)
        {
            if (mValues.TryGetValue(key, out var s))
            {
                var xy = s.Split(',');
                if (xy.Length == 2 && TryParseDouble(xy[0], out var x) && TryParseDouble(xy[1], out var y))
                {
                    return new CadPoint(x, y);
                }
            }
            return defaultValue;
        }

        public void PutPoint(string key, CadPoint value)
        {
            mValues[key] = value.X.ToString("R", CultureInfo.InvariantCulture) + ","
                + value.Y.ToString("R", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads module.setting from the folder. Values read from the file replace those of the
        /// same key; a missing file leaves the setting as it is.
        /// </summary>
        public void Read(string folder)
        {
            var path = Path.Combine(folder, PreCadConst.ModuleSettingName);
            if (!File.Exists(path)) return;
            var root = XDocument.Load(path).Root;
            if (root == null) return;
            foreach (var item in root.Elements(ITEM_TAG))
            {
                var key = (string?)item.Attribute(KEY_ATTR);
                var value = (string?)item.Attribute(VALUE_ATTR);
                if (key != null && value != null)
                {
                    mValues[key] = value;
                }
            }
        }

        /// <summary>
        /// Writes every value to module.setting in the folder, creating the folder if needed.
        /// </summary>
        public void Save(string folder)
        {
            Directory.CreateDirectory(folder);
            var root = new XElement(ROOT_TAG,
                mValues.Select(kv => new XElement(ITEM_TAG, new XAttribute(KEY_ATTR, kv.Key), new XAttribute(VALUE_ATTR, kv.Value))));
            new XDocument(root).Save(Path.Combine(folder, PreCadConst.ModuleSettingName));
        }

        private static bool TryParseDouble(string s, out double value)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
