using System;
using System.IO;
using System.Text;

using Bratetia.Data.DataUtils;


namespace Bratetia.DataServer.Shape
{
    /// <summary>
    /// Tipos de formas de ShapeFiles
    /// </summary>
    public enum Shape_Type
    {
        POINT = 1,
        POLYLINE = 3,
        POLYGON = 5,
    }

    /// <summary>
    /// Point
    /// </summary>
    public struct Point
    {
        public double X;
        public double Y;
    }

    public class Shp
    {
        //Shape file stuff
        private string fileName;
        /// <summary>
        /// Only slots 0 to 3 (min X, min Y, max X, max Y) are ever updated. The other four are
        /// written as zero.
        /// </summary>
        private double[] BoundingBox = new double[8];
        internal Shape_Type ShapeType;
        /// <summary>
        /// Record numbers start at 1. SetBoundingBox also relies on this to spot the first record.
        /// </summary>
        private int NumReg = 1;
        private FileStream fs;
        private BinaryWriter bw;

        #region METHODS

        #region PUBLICS

        internal Shp(String baseFileName, Shape_Type ShapeType)
        {
            if (!baseFileName.EndsWith(".shp"))
            {
                this.fileName = baseFileName + ".shp";
            }
            else
            {
                this.fileName = baseFileName;
            }
            // Creating the file with FileMode.Create empties any existing .shp. The .shx and .prj
            // files are emptied the same way.
            fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            if (fs != null) fs.Close();

            //Crear vacíos el shx y el prj
            fs = new FileStream(fileName.Replace(".shp", ".shx"), FileMode.Create, FileAccess.Write);
            if (fs != null) fs.Close();
            fs = new FileStream(fileName.Replace(".shp", ".prj"), FileMode.Create, FileAccess.Write);
            if (fs != null) fs.Close();

            this.ShapeType = ShapeType;
        }

        internal void Open()
        {
            // Open does not truncate, so the header written afterwards overwrites the start of the
            // file in place.
            fs = new FileStream(fileName, FileMode.Open, FileAccess.Write);
            bw = new BinaryWriter(fs);
        }

        internal void Append()
        {
            fs = new FileStream(fileName, FileMode.Append, FileAccess.Write);
            bw = new BinaryWriter(fs);
        }

        internal void Close()
        {
            if (bw != null) bw.Close();
            if (fs != null) fs.Close();
        }

        internal void WriteFileHeader()
        {
            //Aquí se cambia a bigEndian los valores del código
            //de fichero, la longitud del fichero y la versión
            //puesto que estos son los únicos datos que en el fichero
            //son bigEndian.
            //El resto son todos LittleEndian

            //Código de fichero
            Byte[] data = BitConverter.GetBytes(9994);
            // Only the file code, the file length and the record headers are big-endian. Every
            // other number in the format is little-endian.
            data = data.LittleToBig();
            bw.Write(data);
            //Longitud fichero  (Esto no se conoce hasta acabar de
            //escribir el shp file)
            data = BitConverter.GetBytes(0);
            data = data.LittleToBig();
            bw.Write(data);
            //Sin usar aún 16
            bw.Write(data);
            bw.Write(data);
            bw.Write(data);
            bw.Write(data);
            //Longitud fichero en 16bit (Esto no se conoce hasta acabar de
            //escribir el shp file)
            data = BitConverter.GetBytes(0);
            data = data.LittleToBig();
            // The length written here is 0 as a placeholder. SetDimensions patches offset 24 once
            // the size is known.
            bw.Write(data);
            //Versión a 1000
            bw.Write(1000);
            //Formato de forma
            bw.Write((int)ShapeType);
            //BoundingBox
            for (int iter = 0; iter < 8; iter++)
            {
                bw.Write(BoundingBox[iter]);
            }
        }

        internal void WriteRecord(Point P)
        {
            // Cabecera de registro
            // NumRecord
            Byte[] data = BitConverter.GetBytes(NumReg);
            data = data.LittleToBig();
            bw.Write(data);
            // Content Length
            data = BitConverter.GetBytes(10);
            data = data.LittleToBig();
            bw.Write(data);

            //Tipo de forma del registro (Point == 1)
            bw.Write((int)ShapeType);
            //Coordenadas de la forma (Point: XY)
            bw.Write(P.X);
            bw.Write(P.Y);
            //Actualizar Bounding Box
            SetBoundingBox(P.X, P.Y, P.X, P.Y);
            NumReg++;
        }

        internal void WriteRecord(Poly P)
        {
            // Cabecera de registro
            // NumRecord
            Byte[] data = BitConverter.GetBytes(NumReg);
            data = data.LittleToBig();
            bw.Write(data);
            // Content Length
            data = BitConverter.GetBytes(P.Length);
            data = data.LittleToBig();
            bw.Write(data);
            // Content of record 

            //Tipo de forma del registro (Polyline || Polygon)
            bw.Write((int)ShapeType);

            //Cajade la polilínea
            bw.Write(P.Box[0]);
            bw.Write(P.Box[1]);
            bw.Write(P.Box[2]);
            bw.Write(P.Box[3]);

            //Numero de partes de la polilinea
            bw.Write(P.NumParts);

            //Numero de puntos de la polilinea
            bw.Write(P.NumPoints);

            //Indice del primer punto de cada una de las partes
            for (int iter = 0; iter < P.Parts.Length; iter++)
            {
                bw.Write(P.Parts[iter]);
            }

            //Puntos de la polilínea
            for (int iter = 0; iter < P.Points.Length; iter++)
            {
                bw.Write(P.Points[iter].X);
                bw.Write(P.Points[iter].Y);
            }

            //Actualizar Bounding Box
            SetBoundingBox(P.Box[0], P.Box[1], P.Box[2], P.Box[3]);

            NumReg++;
        }

        internal void SetBoundingBox(double BLX, double BLY, double TRX, double TRY)
        {
            // The first record sets the box outright. Later records only widen it.
            if (NumReg > 1)
            {
                if (BLX < BoundingBox[0]) BoundingBox[0] = BLX;
                if (BLY < BoundingBox[1]) BoundingBox[1] = BLY;
                if (TRX > BoundingBox[2]) BoundingBox[2] = TRX;
                if (TRY > BoundingBox[3]) BoundingBox[3] = TRY;
            }
            else
            {
                BoundingBox[0] = BLX;
                BoundingBox[1] = BLY;
                BoundingBox[2] = TRX;
                BoundingBox[3] = TRY;
            }
        }

        /// <summary>
        /// Este método se ejecuta al acabar de crear el fichero para actualizar
        /// Longitud del fichero y Bonding box
        /// </summary>
        internal void SetDimensions()
        {
            Byte[] data;

            // The shapefile header stores the total length in 16-bit words, so 1000 bytes is
            // written as 500.
            int l = (int)fs.Length / 2;

            // Longitud del fichero 16 bits
            fs.Seek(24, SeekOrigin.Begin);
            data = BitConverter.GetBytes(l);
            data = data.LittleToBig();
            bw.Write(data);

            // Bounding box
            fs.Seek(36, SeekOrigin.Begin);
            data = BitConverter.GetBytes(BoundingBox[0]);
            bw.Write(data);

            data = BitConverter.GetBytes(BoundingBox[1]);
            bw.Write(data);

            data = BitConverter.GetBytes(BoundingBox[2]);
            bw.Write(data);

            data = BitConverter.GetBytes(BoundingBox[3]);
            bw.Write(data);
        }

        #endregion

        #endregion
    }
}
