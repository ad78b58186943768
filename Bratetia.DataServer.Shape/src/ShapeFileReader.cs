using System.Data;
using	ArcViewShapeFileDLLNET; 

namespace Bratetia.DataServer.Shape
{
    public class ShapeFileReader
    {
        public DataTable ReadShape(string nombreFichero)
        {
            // The attribute loop starts both the record and field indices at 1, so record 1 and
            // field 1 are the first read, and runs up to the last of each.
            long	i,j;
            DataTable dt = new DataTable();
            
            ArcViewShapeFileDLLNET.ShapeFiles shapeFile = new ArcViewShapeFileDLLNET.ShapeFiles();
            shapeFile.ReadDataOnMove = (ShapeFiles.eReadMode)(-1);

            shapeFile.OpenShape(nombreFichero, ShapeFiles.eNew.Attach, ShapeFiles.eShapeType.Polygon);

            try
            {
                // The array holds one slot per field, so field j goes into slot j - 1.
                object[] valores= new object[shapeFile.ShapeFields.Count];

                for (j = 1; j <= shapeFile.ShapeFields.Count; j++)
                {
                    dt.Columns.Add();
                }

                for (i = 1; i <= shapeFile.RecordCount; i++)
                {
                    shapeFile.LoadDBFData();
                    for (j = 1; j <= shapeFile.ShapeFields.Count; j++)
                    {
                        valores[j - 1] = shapeFile.ShapeFields[j].Value?.ToString();
                    } 
                    dt.Rows.Add(valores);
                    shapeFile.MoveNext();
                }
                return dt;
            }
            finally
            {
                shapeFile.CloseDbf();
            }
        }
    }
    
}
