// Stand-in for the NineRays report engine's PDF export (the engine is not served); the PDF is
// written by PDFsharp.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using NineRays.Reporting.DOM;

namespace NineRays.Reporting.Export.PDF
{
    /// <summary>
    /// Writes each page of a rendered document as a PDF page of the same size, the page painted
    /// as an image at Resolution dots per inch (JPEG of ImageQuality when ImageQuality is below
    /// 100, else PNG). Making the filter also gives PDFsharp a font resolver reading the system's
    /// fonts where it has none.
    /// </summary>
    public class PDFExportFilter : ExportFilter
    {
        public PDFExportFilter()
        {
            SystemFontResolver.Install();
        }

        public int ImageQuality { get; set; } = 100;

        public float Resolution { get; set; } = 200;

        public void Export(Document document, Stream stream)
        {
            using (var pdf = new PdfDocument())
            {
                pdf.Info.Title = document.Title ?? document.Name ?? "";
                foreach (Page page in document.Pages)
                {
                    PdfPage pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.Size.Width * 72 / 96);
                    pdfPage.Height = XUnit.FromPoint(page.Size.Height * 72 / 96);
                    using (Bitmap bitmap = RenderPage(page, Resolution))
                    using (var imageStream = new MemoryStream())
                    {
                        if (ImageQuality < 100)
                        {
                            ImageCodecInfo jpeg = Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                            var parameters = new EncoderParameters(1);
                            parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(1, ImageQuality));
                            bitmap.Save(imageStream, jpeg, parameters);
                        }
                        else
                        {
                            bitmap.Save(imageStream, ImageFormat.Png);
                        }
                        imageStream.Position = 0;
                        using (XGraphics xg = XGraphics.FromPdfPage(pdfPage))
                        using (XImage image = XImage.FromStream(imageStream))
                        {
                            xg.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                        }
                    }
                }
                pdf.Save(stream, false);
            }
        }
    }

    /// <summary>
    /// PDFsharp font resolver for machines where PDFsharp finds no fonts of its own: asks
    /// fontconfig (fc-match) for the file of a family and style, else takes a DejaVu or Liberation
    /// font under /usr/share/fonts.
    /// </summary>
    internal class SystemFontResolver : IFontResolver
    {
        private static readonly object sync = new object();
        private readonly Dictionary<string, byte[]> faces = new Dictionary<string, byte[]>();

        public static void Install()
        {
            lock (sync)
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT || GlobalFontSettings.FontResolver != null) return;
                GlobalFontSettings.FontResolver = new SystemFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string file = FindFile(familyName, bold, italic);
            if (file == null) return null;
            lock (faces)
            {
                if (!faces.ContainsKey(file)) faces[file] = File.ReadAllBytes(file);
            }
            return new FontResolverInfo(file);
        }

        public byte[] GetFont(string faceName)
        {
            lock (faces)
            {
                byte[] data;
                return faces.TryGetValue(faceName, out data) ? data : File.ReadAllBytes(faceName);
            }
        }

        private static string FindFile(string familyName, bool bold, bool italic)
        {
            string pattern = familyName + ":style=" + (bold ? (italic ? "Bold Italic" : "Bold") : (italic ? "Italic" : "Regular"));
            try
            {
                var start = new ProcessStartInfo("fc-match", "-f \"%{file}\" \"" + pattern.Replace("\"", "") + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                using (Process p = Process.Start(start))
                {
                    string file = p.StandardOutput.ReadToEnd().Trim();
                    p.WaitForExit();
                    if (file.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) && File.Exists(file)) return file;
                }
            }
            catch (Exception)
            {
                // No fontconfig: look at the font folder.
            }
            if (!Directory.Exists("/usr/share/fonts")) return null;
            string style = bold ? (italic ? "-BoldOblique" : "-Bold") : (italic ? "-Oblique" : "");
            foreach (string name in new[] { "DejaVuSans" + style + ".ttf", "LiberationSans-" + (bold ? (italic ? "BoldItalic" : "Bold") : (italic ? "Italic" : "Regular")) + ".ttf", "DejaVuSans.ttf" })
            {
                string[] found = Directory.GetFiles("/usr/share/fonts", name, SearchOption.AllDirectories);
                if (found.Length > 0) return found[0];
            }
            return null;
        }
    }
}
