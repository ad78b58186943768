/*
 * Translates user-interface strings through a map from key to translation that is kept as an XML
 * file in the shared application data folder. LoadDictionary must run first, because until it does
 * both Translate overloads return their input untouched. Translate(string) falls back to the key
 * when the key is missing or its translation is empty. With AddNoFound set, it also records
 * missing keys with empty translations and sets NewEntries, and SaveDictionary rewrites the whole
 * file only then. Translate(object) walks tool strips, menu items, tooltips and control trees,
 * passing each text through Translate(string).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using ZenlaVo.Common.Types.Globalization;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
    public class WinTranslator : ITranslator
    {
        public bool AddNoFound { get; set; }

        public bool Generating { get; set; }

        public bool NewEntries { get; private set; }

        public void LoadDictionary()
        {
            string fileName = GetDictionaryFile();
            // A missing file is created first, holding whatever map is currently in memory, or
            // just an empty dictionary root when none is.
            if (!File.Exists(fileName))
                CreateDictionary();

            NewEntries = false;
            dictionary = new Dictionary<string, string>();
            var doc = new XmlDocument();
            // With XmlResolver set to null, the loader resolves no external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(fileName);
            
            // A file whose root element is not named dictionary leaves the map empty, but still
            // non-null.
            XmlNode rootNode = doc["dictionary"];
            if (rootNode == null)
                return;

            foreach (XmlNode child in rootNode.ChildNodes)
            {
                XmlElement xe = child["text"];
                string text = xe == null ? null : xe.InnerText;

                // Items with no text element, or with empty text, are skipped.
                if (string.IsNullOrEmpty(text)) continue;

                XmlElement xe1 = child["translation"];
                // A missing translation element stores null, which Translate(string) treats like
                // an empty translation and answers with the key.
                string translation = xe1 == null ? null : xe1.InnerText;

                // When the same text appears twice, the first item wins.
                if (!dictionary.ContainsKey(text))
                    dictionary.Add(text, translation);
            }
        }

        private Dictionary<string, string> dictionary;

        public void SaveDictionary()
        {
            // Nothing is written unless Translate(string) has added entries since the last load or
            // save.
            if (!NewEntries) return;

            CreateDictionary();
            NewEntries = false;
        }

        public void SaveDictionary(Stream stream)
        {
        
        }

        private void CreateDictionary()
        {
            string fileName = GetDictionaryFile();

            try
            {
                // The file is overwritten with every entry, each as an item element holding text
                // and translation.
                using (var writer = new XmlTextWriter(fileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("dictionary");
                    if (dictionary != null)
                        foreach (string text in dictionary.Keys)
                        {
                            writer.WriteStartElement("item");
                            writer.WriteElementString("text", text);
                            writer.WriteElementString("translation", dictionary[text]);
                            writer.WriteEndElement();
                        }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing is rethrown as ApplicationException naming the file,
                // with the first exception kept as the inner one.
                throw new ApplicationException(String.Format(MSG_DICTIONARY_UNSAVED, fileName), ex);
            }
        }

        private static readonly string MSG_DICTIONARY_UNSAVED = "No se ha podido guardar el diccionario en '{0}'";

        public void AddNewEntry(string key)
        {
        }
 
        public string GetDictionaryFile()
        {
            // CommonApplicationData is shared by all users, unlike the per-user folder FormOpenUrl
            // uses. For product P the result is that folder\P\P.dictionary.xml.
            string directoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Application.ProductName);

            // Creates the folder as a side effect, so later writes to the returned path have a
            // directory to go into.
            if (!Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);

            return Path.Combine(directoryName, Application.ProductName + ".dictionary.xml");
        }

        public string Translate(string key)
        {
            if (dictionary == null)
                return key;

            if (string.IsNullOrEmpty(key))
                return key;
 
            // ReSharper disable once PossibleNullReferenceException
            if (!dictionary.ContainsKey(key))
            {
                // Example: with AddNoFound true, Translate("Abrir") on a missing key stores
                // "Abrir" mapped to an empty string and returns "Abrir"; the next SaveDictionary
                // writes it out.
                if (AddNoFound)
                {
                    dictionary.Add(key, string.Empty);
                    NewEntries = true;
                }

                return key;
            }

            string translation = dictionary[key];
            if (string.IsNullOrEmpty(translation))
                return key;

            return translation;
        }

        public void Translate(object obj)
        {
            if (obj == null || dictionary == null)
				return;

            // Order matters here: ToolStrip is itself a Control, and ToolStripDropDownItem derives
            // from ToolStripItem, so each more specific check has to run first.
            if (obj is ToolStrip)
            {
                // Recorremos los subelementos del menu.
                ToolStrip menu = (ToolStrip) obj;
                foreach (ToolStripItem item in menu.Items)
                    Translate(item);

                return;
            }

            if (obj is ToolStripDropDownItem)
            {
                // Traducimos los hijos del object.
                var submenu = (ToolStripDropDownItem) obj;

                if (!string.IsNullOrEmpty(submenu.Text))
                {
                    submenu.Text = Translate(submenu.Text);
                }

                // The tooltip is translated only when AutoToolTip is off, because with it on the
                // item shows its Text as the tooltip.
                if (!submenu.AutoToolTip && !string.IsNullOrEmpty(submenu.ToolTipText))
                    submenu.ToolTipText = Translate(submenu.ToolTipText);

                foreach (ToolStripItem submenuItem in submenu.DropDownItems)
                    Translate(submenuItem);

                return;

            }

            if (obj is ToolStripItem)
            {
                // Me traduzco el propio object.
                var item = (ToolStripItem) obj;

                if (!string.IsNullOrEmpty(item.Text))
                {
                    item.Text = Translate(item.Text);
                }

                if (item.AutoToolTip) return;
                
                if (string.IsNullOrEmpty(item.ToolTipText)) return;
                
                item.ToolTipText = Translate(item.ToolTipText);

                return;
            }

            if (obj is ToolTip)
            {
                // ToolTip exposes no public list of its controls, so the non-public tools field is
                // read by reflection. If that field is absent or is not a Hashtable, the tooltip
                // is left as it is.
                FieldInfo fi = obj.GetType().GetField("tools", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fi == null)
                    return;

                var tools = fi.GetValue(obj) as Hashtable;
                if (tools == null)
                    return;

                var toolTip = (ToolTip) obj;
                var arrKeys = new Control[tools.Keys.Count];
                tools.Keys.CopyTo(arrKeys, 0);
                foreach (Control control in arrKeys)
                {
                    string originalToolTipStr = toolTip.GetToolTip(control);
                    // The current tooltip string goes through Translate(string), so an empty or
                    // unknown one comes back unchanged.
                    toolTip.SetToolTip(control, Translate(originalToolTipStr));
                }

                return;
            }

            if (obj is Control)
            {
                var control = (Control) obj;

                if (!string.IsNullOrEmpty(control.Text))
                {
                    // The control's own text is translated first, and then each child control
                    // recurses through this same method.
                    control.Text = Translate(control.Text);
                }

                // Traducimos los hijos del control.
                foreach (Control subControl in control.Controls)
                    Translate(subControl);

                // Traducimos los toolTips asociados al control.
                foreach (FieldInfo fieldInfo in obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    // Only fields of exactly type ToolTip are matched. GetFields with these flags
                    // does not return private fields declared on base classes, so those tooltips
                    // are not reached.
                    if (fieldInfo.FieldType != typeof (ToolTip)) continue;

                    var toolTip = (ToolTip) fieldInfo.GetValue(obj);
                    if (toolTip != null)
                        Translate(toolTip);
                }
            }
  
        }
    }
}
