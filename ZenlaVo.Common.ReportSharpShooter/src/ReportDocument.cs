/*
 * Builds a plain NineRays Document from this subclass. It assigns the name, title, description,
 * common script, script language, metric unit, stylesheet and double-pass flag. It then adds every
 * page to the new document.
 */
using System;
using NineRays.Reporting.DOM;

namespace ZenlaVo.Common.ReportSharpShooter
{
    /// <summary>
    ///   Base Document mit Sharpshooter-Erweiterung. Konvertiert die
    ///   Sharpshooter-Section-Collections auf die NineRays-Collections.
    /// </summary>
    [Obsolete]
    public class ReportDocument : Document
    {
        public Document ConvertToBase()
        {
            var doc = new Document {Name = Name};
            doc.Title = Title;
            doc.Description = Description;
            doc.CommonScript = CommonScript;
            doc.ScriptLanguage = ScriptLanguage;
            doc.MetricUnit = MetricUnit;
            doc.StyleSheet = StyleSheet;
            doc.DoublePass = DoublePass;
            // Pages are added one at a time, keeping their existing order.
            foreach (Page page in Pages)
            {
                doc.Pages.Add(page);
            }
            return doc;
        }
    }
}
