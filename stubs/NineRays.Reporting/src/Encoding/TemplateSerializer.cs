// Stand-in for the NineRays report engine's template files (the engine is not served).
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Xml;
using NineRays.Reporting.DOM;

namespace NineRays.Reporting.Encoding
{
    /// <summary>
    /// Reads and writes templates as XML: a Document element with Page elements holding Control
    /// elements (Type = the control's full type name). Each property that converts to and from
    /// text is an attribute; a read-only property holding an expandable object (a text format) is
    /// a child element with its own attributes; images are base64 PNG.
    /// </summary>
    public static class TemplateSerializer
    {
        public static Document Load(string fileName)
        {
            var xml = new XmlDocument();
            xml.Load(fileName);
            XmlElement root = xml.DocumentElement;
            if (root == null || root.Name != "Document")
                throw new FormatException(fileName + " is not a report template.");
            var document = new Document();
            ReadProperties(root, document);
            foreach (XmlElement pageElement in root.SelectNodes("Page"))
            {
                var page = new Page();
                ReadProperties(pageElement, page);
                document.Pages.Add(page);
                ReadControls(pageElement, page);
            }
            return document;
        }

        public static void Save(Document document, string fileName)
        {
            var xml = new XmlDocument();
            XmlElement root = xml.CreateElement("Document");
            xml.AppendChild(root);
            WriteProperties(root, document);
            foreach (Page page in document.Pages)
            {
                XmlElement pageElement = xml.CreateElement("Page");
                root.AppendChild(pageElement);
                WriteProperties(pageElement, page);
                WriteControls(pageElement, page);
            }
            xml.Save(fileName);
        }

        private static void ReadControls(XmlElement element, IContainerControl container)
        {
            foreach (XmlElement controlElement in element.SelectNodes("Control"))
            {
                Type type = FindType(controlElement.GetAttribute("Type"));
                var control = (ReportControl)Activator.CreateInstance(type);
                ReadProperties(controlElement, control);
                container.Controls.Add(control);
                if (control is IContainerControl)
                    ReadControls(controlElement, (IContainerControl)control);
            }
        }

        private static void WriteControls(XmlElement element, IContainerControl container)
        {
            foreach (ReportControl control in container.Controls)
            {
                XmlElement controlElement = element.OwnerDocument.CreateElement("Control");
                element.AppendChild(controlElement);
                controlElement.SetAttribute("Type", control.GetType().FullName + ", " + control.GetType().Assembly.GetName().Name);
                WriteProperties(controlElement, control);
                if (control is IContainerControl)
                    WriteControls(controlElement, (IContainerControl)control);
            }
        }

        /// <summary>Registered control types first, so a template names them by full name only.</summary>
        private static Type FindType(string name)
        {
            string fullName = name.Split(',')[0].Trim();
            foreach (Type t in ReportControl.ControlTypes)
                if (t.FullName == fullName) return t;
            Type type = Type.GetType(name, false);
            if (type == null || !typeof(ReportControl).IsAssignableFrom(type))
                throw new FormatException("Unknown report control type " + name);
            return type;
        }

        private static bool IsStored(PropertyDescriptor p)
        {
            return p.SerializationVisibility != DesignerSerializationVisibility.Hidden;
        }

        private static void WriteProperties(XmlElement element, object target)
        {
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(target))
            {
                if (!IsStored(p)) continue;
                object value;
                try
                {
                    value = p.GetValue(target);
                }
                catch (Exception)
                {
                    continue;
                }
                if (value == null) continue;
                if (p.IsReadOnly)
                {
                    if (p.Converter is ExpandableObjectConverter && !(value is string))
                    {
                        XmlElement child = element.OwnerDocument.CreateElement(p.Name);
                        element.AppendChild(child);
                        WriteProperties(child, value);
                    }
                    continue;
                }
                string text = ToText(p, value);
                if (text != null) element.SetAttribute(p.Name, text);
            }
        }

        private static void ReadProperties(XmlElement element, object target)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(target);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                PropertyDescriptor p = properties.Find(attribute.Name, false);
                if (p == null || p.IsReadOnly) continue;
                p.SetValue(target, FromText(p, attribute.Value));
            }
            foreach (XmlNode node in element.ChildNodes)
            {
                PropertyDescriptor p = node is XmlElement ? properties.Find(node.Name, false) : null;
                if (p == null || !p.IsReadOnly) continue;
                object value = p.GetValue(target);
                if (value != null) ReadProperties((XmlElement)node, value);
            }
        }

        private static string ToText(PropertyDescriptor p, object value)
        {
            if (value is PointF)
            {
                var point = (PointF)value;
                return point.X.ToString(CultureInfo.InvariantCulture) + "; " + point.Y.ToString(CultureInfo.InvariantCulture);
            }
            if (value is Image)
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    ((Image)value).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            TypeConverter converter = p.Converter;
            if (!converter.CanConvertTo(typeof(string)) || !converter.CanConvertFrom(typeof(string))) return null;
            return converter.ConvertToInvariantString(value);
        }

        private static object FromText(PropertyDescriptor p, string text)
        {
            if (p.PropertyType == typeof(PointF))
            {
                string[] xy = text.Split(';');
                return new PointF(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
            }
            if (typeof(Image).IsAssignableFrom(p.PropertyType))
                return Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(text)));
            return p.Converter.ConvertFromInvariantString(text);
        }
    }
}
