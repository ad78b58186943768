/*
 * Keeps legacy control and document type names usable by subclassing the current report types with
 * empty bodies. PrintDocument can also turn itself into a plain Document: ConvertToBase copies its
 * document-level settings and then its pages into a new instance.
 */
using System;
using NineRays.Reporting.DOM;
using System.ComponentModel;
using NineRays.Basics.Drawing;
using System.Drawing.Printing;

namespace Bratetia.DNPrinterControls
{
    [Obsolete()]
    public class Canvas : Picture
    {
        public Canvas() : base() { }
    }

    [Obsolete()]
    public class Mosaic : Canvas
    {
        public Mosaic() : base() { }
    }

    [Obsolete()]
    public class GraphScale : Box
    {
        public GraphScale() : base() { }
    }

    [Obsolete()]
    public class TextScale : TextBox
    {
        public TextScale() : base() { }
    }

    [Obsolete()]
    public class Escala : ReportControl
    {
        public Escala() : base() { }
    }
}

namespace Bratetia.Printing
{
    [Obsolete()]
    public class PrintDocument : Document
    {
        public Document ConvertToBase()
        {
            Document pivot = new Document();
            pivot.Name = Name;
            pivot.Title = Title;
            pivot.Description = Description;
            pivot.CommonScript = CommonScript;
            pivot.ScriptLanguage = ScriptLanguage;
            pivot.MetricUnit = MetricUnit;
            pivot.StyleSheet = StyleSheet;
            pivot.DoublePass = DoublePass;
            // The same Page objects are added to the new document, in their current order. No page
            // is cloned here.
            foreach (Page page in Pages)
            {
                pivot.Pages.Add(page);
            }
            return pivot;
        }
    }
}
