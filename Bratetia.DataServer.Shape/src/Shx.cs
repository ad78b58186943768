using System;
using System.Text;
using System.IO;
using Bratetia.Data.DataUtils;

namespace Bratetia.DataServer.Shape
{
    class Shx
    {
        public Shx()
        {

        }

        public static void GeneraShx(string baseFileName)
        {
            FileStream fsShp = null;
            BinaryReader bwShp = null;
            FileStream fsShx = null;
            BinaryWriter bwShx = null;

            int NumRegReal = 1;
            // The 100-byte header is 50 words, and the first record starts at byte 100.
            int finReg = 2 * 50; //(tamaño de la cabecera)=100/2=50
            int tamañoReg;
            int tamañoSHP;
            byte[] bufferShp = new byte[2 * 50]; //cabecera de 100 bytes
            byte[] bf = new byte[4]; //Tamaño del fichero: bytes 24 a 27 de la cabecera

            // The name is lower-cased. This only matters on case-sensitive file systems.
            baseFileName = baseFileName.ToLower().Replace(".shp", "");

            if (File.Exists(baseFileName + ".shp"))
            {
                fsShp = new FileStream(baseFileName + ".shp", FileMode.Open, FileAccess.Read);
                bwShp = new BinaryReader(fsShp);
                fsShx = new FileStream(baseFileName + ".shx", FileMode.Create, FileAccess.Write);
                bwShx = new BinaryWriter(fsShx);

                //Copiar cabecera en el shx.
                bufferShp = bwShp.ReadBytes(50 * 2);
                bwShx.Write(bufferShp);

                //Obtener el tamaño actual del fichero
                bf[0] = bufferShp[24];
                bf[1] = bufferShp[25];
                bf[2] = bufferShp[26];
                bf[3] = bufferShp[27];
                bf = bf.BigToLittle();
                // The stored length is in words, so it is doubled to get bytes. For example, 500
                // becomes 1000.
                tamañoSHP = 2 * (BitConverter.ToInt32(bf, 0));

                // Each index entry is the record's offset in words followed by its content length
                // copied as is from the record header.
                while (finReg + 4 < tamañoSHP)
                {
                    //Longitud desde el inicio del fichero al offset del registro.
                    bf = BitConverter.GetBytes(finReg / 2);
                    bf = bf.LittleToBig(); //byte[] to bigendian
                    bwShx.Write(bf);

                    //Ir al inicio del tamaño del registro 8+4
                    fsShp.Seek(finReg + 4, SeekOrigin.Begin);
                    bf = bwShp.ReadBytes(4); //longitud del contenido del registro
                    bwShx.Write(bf); //Tamaño del registro
                    bf = bf.BigToLittle();
                    tamañoReg = BitConverter.ToInt32(bf, 0); //pasar de byte[] a int

                    // The next record starts after the 8-byte header plus the content length in
                    // bytes. For example, a point with content length 10 moves on 28 bytes.
                    finReg += 8 + (2 * tamañoReg); //Recalcular offset del siguiente registro
                    NumRegReal++;
                }
                // The counter starts at 1 and goes up once per record, so it is reduced by one to
                // give the true count.
                NumRegReal--; //Eliminar el ultimo ciclo realizado.

                //Actualizar la longitud del fichero en palabras de 16 bits
                bf = BitConverter.GetBytes(50 + (4 * NumRegReal));
                bf = bf.LittleToBig();
                fsShx.Seek(24, SeekOrigin.Begin);
                bwShx.Write(bf);
            }

            //Cerrar archivos
            if (bwShp != null)
                bwShp.Close();
            if (fsShp != null)
                fsShp.Close();
            if (bwShx != null)
                bwShx.Close();
            if (fsShx != null)
                fsShx.Close();
        }



    }
}
