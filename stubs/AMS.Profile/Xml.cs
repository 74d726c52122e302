// Stand-in for AMS.Profile, which no package registry serves: the Xml profile class with the
// members the PELVORIA gateway calls. Entries live in an XML file of the form
// <profile><section name="..."><entry name="...">value</entry></section></profile>; the default
// file is the running program's configuration file name with ".xml" in place of ".config"
// (PelvoriaBACnetServer.exe.config -> PelvoriaBACnetServer.exe.xml), so it sits beside the program.
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace AMS.Profile
{
    /// <summary>
    /// Each get or set reloads the whole XML file under one lock shared by all instances, and a set
    /// saves it straight back. The typed getters work from the string value and return the default
    /// when the entry is missing or unparsable: integers and doubles are parsed with the invariant
    /// culture, and a boolean accepts true/false or an integer, where any nonzero value means true.
    /// </summary>
    public class Xml
    {
        private readonly string name;

        public Xml()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            name = config.Substring(0, config.LastIndexOf('.')) + ".xml";
        }

        public string GetValue(string section, string entry, string defaultValue)
        {
            lock (typeof(Xml))
            {
                XmlElement e = Find(Load(), section, entry, false);
                return e == null ? defaultValue : e.InnerText;
            }
        }

        public int GetValue(string section, string entry, int defaultValue)
        {
            int value;
            return int.TryParse(GetValue(section, entry, (string)null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public double GetValue(string section, string entry, double defaultValue)
        {
            double value;
            return double.TryParse(GetValue(section, entry, (string)null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public bool GetValue(string section, string entry, bool defaultValue)
        {
            string text = GetValue(section, entry, (string)null);
            bool value;
            int number;
            if (bool.TryParse(text, out value)) return value;
            return int.TryParse(text, out number) ? number != 0 : defaultValue;
        }

        /// <summary>Adds or replaces the entry (creating the file and section as needed).</summary>
        public void SetValue(string section, string entry, object value)
        {
            lock (typeof(Xml))
            {
                XmlDocument doc = Load();
                XmlElement e = Find(doc, section, entry, true);
                e.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
                if (e.InnerText.Length == 0) e.IsEmpty = true;
                doc.Save(name);
            }
        }

        private XmlDocument Load()
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(name)) doc.Load(name);
            else doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><profile />");
            return doc;
        }

        private static XmlElement Find(XmlDocument doc, string section, string entry, bool create)
        {
            XmlElement parent = doc.DocumentElement;
            foreach (string[] step in new[] { new[] { "section", section }, new[] { "entry", entry } })
            {
                XmlElement child = null;
                foreach (XmlNode node in parent.ChildNodes)
                    if (node is XmlElement && node.Name == step[0] && ((XmlElement)node).GetAttribute("name") == step[1]) child = (XmlElement)node;
                if (child == null)
                {
                    if (!create) return null;
                    child = doc.CreateElement(step[0]);
                    child.SetAttribute("name", step[1]);
                    parent.AppendChild(child);
                }
                parent = child;
            }
            return parent;
        }
    }
}
