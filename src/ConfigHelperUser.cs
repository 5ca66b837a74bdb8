using System;
using System.IO;
using System.Xml;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// The user settings in User.config beside the exe: one element per key under the root, its
    /// text the value ("true"/"false" for the flags MainWindow reads at start).
    /// </summary>
    public static class ConfigHelperUser
    {
        public static string ProductionMode = "ProductionMode";
        public static string ProductionSFTP = "ProductionSFTP";
        public static string DeleteOldPFX = "DeleteOldPFX";

        public static string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "User.config");

        /// <summary>
        /// null when the key has no element.
        /// </summary>
        public static string GetNodeValue(string key)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(ConfigFile);
            XmlNode node = xmlDoc.DocumentElement[key];
            return node == null ? null : node.InnerText;
        }

        /// <summary>
        /// Writes the value into the file at once, adding the element if the key has none.
        /// </summary>
        public static void SetNodeValue(string key, string value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(ConfigFile);
            XmlNode node = xmlDoc.DocumentElement[key] ?? xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement(key));
            node.InnerText = value;
            xmlDoc.Save(ConfigFile);
        }
    }
}
