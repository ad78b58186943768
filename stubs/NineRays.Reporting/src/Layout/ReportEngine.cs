// Stand-in for the NineRays report engine's layout engine (the engine is not served).
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using NineRays.Reporting.Components;
using NineRays.Reporting.DOM;

namespace NineRays.Reporting.Layout
{
    /// <summary>What a control sees while a template is rendered: the page being produced and
    /// the data sources its text expressions read.</summary>
    public class ReportEngine
    {
        private static readonly Regex expression = new Regex(@"\[([^\[\]]+)\]");

        public ReportEngine(DataSourceManager dataSources)
        {
            DataSources = dataSources;
        }

        public DataSourceManager DataSources { get; private set; }

        /// <summary>The produced page that production copies are added to.</summary>
        public Page ProductionPage { get; internal set; }

        /// <summary>Where the container being rendered lies on the page.</summary>
        public PointF Offset { get; set; }

        /// <summary>
        /// Replaces each [source.member.member] in the text with the value read from the data
        /// source of that name (a list gives its first item); an expression that names no data
        /// source or member is left as written.
        /// </summary>
        public string ExpandText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return expression.Replace(text, m =>
            {
                string[] path = m.Groups[1].Value.Split('.');
                object value;
                if (!DataSources.TryGetValue(path[0].Trim(), out value)) return m.Value;
                for (int i = 1; i < path.Length; i++)
                {
                    if (!TryGetMember(First(value), path[i].Trim(), out value)) return m.Value;
                }
                value = First(value);
                return value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }

        private static object First(object value)
        {
            if (value is IEnumerable && !(value is string) && !(value is IDictionary))
            {
                foreach (object item in (IEnumerable)value) return item;
                return null;
            }
            return value;
        }

        private static bool TryGetMember(object target, string name, out object value)
        {
            value = null;
            if (target == null) return false;
            var dictionary = target as IDictionary;
            if (dictionary != null)
            {
                foreach (DictionaryEntry entry in dictionary)
                    if (string.Equals(Convert.ToString(entry.Key), name, StringComparison.OrdinalIgnoreCase))
                    {
                        value = entry.Value;
                        return true;
                    }
                return false;
            }
            PropertyDescriptor property = TypeDescriptor.GetProperties(target).Find(name, true);
            if (property != null)
            {
                value = property.GetValue(target);
                return true;
            }
            var field = target.GetType().GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
            if (field == null) return false;
            value = field.GetValue(target);
            return true;
        }
    }
}
