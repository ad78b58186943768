/*
 * Encodes a 2-D grid of doubles as a tagged binary buffer and decodes it back as floats, together
 * with a no-data value and an over-resolution flag. Write and Read go through version dispatchers
 * that accept only version 0. The layout is version, noData, flag, the two dimensions, then every
 * cell with x as the outer loop. Cells are narrowed to float on write, while noData stays a
 * double.
 */
using System;
using System.IO;

namespace ZenlaVo.Common.IO
{
    public class BinaryGridSerializer
    {
        #region Consts
        const int VERSION = 0;
        #endregion

        #region public

        public static byte[] Write(double[,] data, double NoData, bool overResolution)
        {
            return WriteVersion(VERSION, data, NoData, overResolution);
        }

        /// <summary>
        /// Only VERSION is accepted, so v acts as a check rather than a choice of format.
        /// </summary>
        public static byte[] WriteVersion(int v, double[,] data, double noData, bool overResolution)
        {
            if (v == VERSION)
            {
                return WriteVersion0(data, noData, overResolution);
            }
            else
            {
                throw new Exception("BinaryGridSerializer no soporta VERSION " + v);
            }
        }

        /// <summary>
        /// The VERSION passed here only selects the decoder; the version actually stored in buf is
        /// checked inside ReadVersion0.
        /// </summary>
        public static float[,] Read(byte[] buf, out double noData, out bool overResolution)
        {
            return ReadVersion(VERSION, buf, out noData, out overResolution);
        }
        #endregion

        #region private

        private static byte[] WriteVersion0(double[,] data, double noData, bool overResolution)
        {
            using (var writer = SerializationWriter.GetWriter())
            {
                writer.WriteObject(VERSION);
                writer.WriteObject(noData);
                writer.WriteObject(overResolution);

                // Dimension 0 is written as countX and drives the outer loop, so cell [x, y] sits
                // at position x * countY + y in the cell sequence.
                var countX = data.GetLength(0);
                var countY = data.GetLength(1);

                writer.WriteObject(countX);
                writer.WriteObject(countY);

                for (var x = 0; x < countX; x++)
                    for (var y = 0; y < countY; y++)
                    {
                        // Narrowing loses precision. For example, 0.1 is stored as the nearest
                        // float, about 0.100000001.
                        writer.WriteObject((float) data[x, y]);
                    }

                writer.BaseStream.Flush();

                return ((MemoryStream) writer.BaseStream).ToArray();
            }
        }

        static float[,] ReadVersion0(byte[] buf, out double noData, out bool overResolution)
        {
            try
            {
                noData = Double.MinValue;
                overResolution = false;

                using (var reader = SerializationReader.GetReader(buf))
                {
                    var v = (int)reader.ReadObject();

                    // A different stored version goes to ReadVersion, which throws for anything
                    // but VERSION; that exception is caught below and wrapped.
                    if (v != VERSION)
                    {
                        return ReadVersion(v, buf, out noData, out overResolution);
                    }

                    noData = (double) reader.ReadObject();
                    overResolution = (bool) reader.ReadObject();

                    var countX = (int) reader.ReadObject();
                    var countY = (int) reader.ReadObject();

                    var remaining = reader.BaseStream.Length - reader.BaseStream.Position;

                    // Each cell needs a one-byte tag plus a four-byte float, so more than
                    // remaining / 5 cells cannot be present. For example, 100 bytes left allows 20
                    // cells, so a 5 x 5 grid is rejected. The product is taken as a long because
                    // 65536 * 65536 overflows int to 0.
                    if (countX < 0 || countY < 0 ||
                        (long) countX * countY > remaining / (sizeof(byte) + sizeof(float)))
                    {
                        throw new InvalidDataException("Dimensiones de la malla no válidas: " + countX + " x " + countY);
                    }

                    var data = new float[countX, countY];

                    for (var x = 0; x < countX; x++)
                        for (var y = 0; y < countY; y++)
                        {
                            // Each cell must be boxed as a float, which the float cast in
                            // WriteVersion0 provides.
                            data[x, y] = (float) reader.ReadObject();
                        }

                    return data;
                }
            }
            catch (Exception e)
            {
                // Every failure, including the dimension check and bad casts, reaches callers as a
                // plain Exception with the cause as InnerException.
                throw new Exception("Fallo en la deserialización",e);
            }
        }

        static float[,] ReadVersion(int v, byte[] bytes, out double noData, out bool overResolution)
        {
            if (v == VERSION)
            {
                return ReadVersion0(bytes, out noData, out overResolution);
            }

            throw new Exception("BinaryGridSerializer no soporta VERSION " + v);
        }


        #endregion
    }
}
