/*
 * Creates print documents, opens a designer, and deletes temp files, optionally given a
 * last-access DateTime.
 */
namespace ZenlaVo.Common.DinaMap.Printing
{
    public interface IPrintDocumentFactory
    {
        IPrintDocument CreatePrintDocument();
        void ShowDesigner();
        void ShowDesigner(object dataSource);
        string TempDirectory { get; }
        void DeleteTempFiles();
        void DeleteTempFiles(System.DateTime lastAccess);
    }
}
