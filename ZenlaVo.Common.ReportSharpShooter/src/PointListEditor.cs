/*
 * Turns lists of points into text of the form "x;y|x;y" and back, using the invariant culture and
 * rounding to four decimals. It also edits that text in the designer: the text is expanded into a
 * List<PointF>, edited in the standard collection editor shown modally, and turned back into text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Globalization;
using ZenlaVo.Common.Types.Geometry;
using System.Drawing;

namespace ZenlaVo.Common.ReportSharpShooter
{
    class PointListEditor : CollectionEditor
    {
        public static string DoublePoint2String(DoublePoint value)
        {
            // Example: (1.23456, 5) becomes "1.2346;5".
            return System.Math.Round(value.X, 4).ToString(CultureInfo.InvariantCulture) + ";" + System.Math.Round(value.Y, 4).ToString(CultureInfo.InvariantCulture);
        }

        public static DoublePoint String2DoublePoint(string value)
        {
            // Empty parts are dropped, so "1;;2" reads as (1, 2). Parts after the second are
            // ignored. Fewer than two parts throws IndexOutOfRangeException, and text that is not
            // a number throws FormatException.
            string[] lines = value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            return new DoublePoint(Convert.ToDouble(lines[0], CultureInfo.InvariantCulture), Convert.ToDouble(lines[1], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A null or empty list gives an empty string.
        /// </summary>
        public static string DoublePointList2String(List<DoublePoint> ps)
        {
            string xy = "";
            if (ps != null)
            {
                foreach (var item in ps)
                {
                    if (xy != "")
                    {
                        xy += "|";
                    }
                    xy += DoublePoint2String(item);
                }
            }
            return xy;
        }

        public static List<DoublePoint> String2DoublePointList(string value)
        {
            List<DoublePoint> ps = new List<DoublePoint>();
            // A null string gives an empty list. Empty segments are skipped, so "" also gives an
            // empty list. One malformed segment makes the whole parse throw.
            if (value != null)
            {
                var xys = value.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var xy in xys)
                {
                    ps.Add(String2DoublePoint(xy));
                }
            }
            return ps;

        }

        /// <summary>
        /// The type argument is ignored; the editor always edits a List&lt;PointF&gt;.
        /// </summary>
        public PointListEditor(Type type) : base(typeof(List<System.Drawing.PointF>))
        {
        }


        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if (context != null && context.Instance != null)
            {
                return UITypeEditorEditStyle.Modal;
            }
            return base.GetEditStyle(context);
        }
        

        private IWindowsFormsEditorService edSvc = null;
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (context != null && context.Instance != null && provider != null)
            {
                edSvc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (edSvc != null)
                {
                    List<PointF> pts = String2DoublePointList((string)value).Select(dp => new PointF((float)dp.X, (float)dp.Y)).ToList();
                    // Points pass through float during editing, so precision beyond float is lost
                    // before the four-decimal rounding. The value must be a string, or the cast
                    // throws.
                    return DoublePointList2String(((List<PointF>)base.EditValue(context, provider, pts)).Select(pF => new DoublePoint(pF.X, pF.Y)).ToList());
                }
            }
            // Without a context, an instance or an editor service, the value is returned
            // unchanged.
            return value;
        }
    }
}
