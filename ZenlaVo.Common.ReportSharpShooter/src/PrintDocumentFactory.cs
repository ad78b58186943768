/*
 * Implements IPrintDocumentFactory by handing most work to PrintDocument. Each new document gets
 * an IMapPainter, resolved through the injected resolver at the moment it is created. The
 * designer, the temp directory and temp file cleanup use static PrintDocument members.
 * ShowDesigner registers the report components before it builds the form, so the designer can
 * offer them.
 */
using System;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.ReportSharpShooter
{
    public class PrintDocumentFactory : IPrintDocumentFactory
    {
        private readonly IDependencyResolver _resolver;

        public PrintDocumentFactory(IDependencyResolver resolver)
        {
            _resolver = resolver;
        }

        public IPrintDocument CreatePrintDocument()
        {
            return new PrintDocument(_resolver.Resolve<IMapPainter>());
        }

        public void ShowDesigner()
        {
            // Opens the designer with no data source added.
            ShowDesigner(null);
        }

        public void ShowDesigner(object dataSource)
        {
            PrintDocument.RegisterComponents();
            var form = new DesignerForm();
            // A non-null source is added under the name "Data". With null, the form opens without
            // any source added here.
            if (dataSource != null) form.ReportGenerator.DataSources.Add("Data", dataSource);
            form.Show();
        }

        public string TempDirectory
        {
            get { return PrintDocument.GetTempDir(); }
        }

        public void DeleteTempFiles()
        {
            // Passes the current time as the last-access cutoff. PrintDocument decides which files
            // that cutoff removes.
            PrintDocument.DeleteTempFiles(DateTime.Now);
        }

        public void DeleteTempFiles(DateTime lastAccess)
        {
            PrintDocument.DeleteTempFiles(lastAccess);
        }
    }
}
