using System;

namespace ZenlaVo.Common.Image.StdRemoteImageSource
{
    /// <summary>
    /// Utilidad para firmar los números double con que comunicamos las peticiones de imagenes WMS con aspimagedispatcher.aspx
    /// </summary>
    internal class InternalDoubleSignature
    {
        private static int a = 101;
        private static int b = 337;

        /// <summary>
        /// Constitye el atributo A
        /// </summary>
        internal static int A
        {
            set { InternalDoubleSignature.a = value; }
        }
        /// <summary>
        /// Constitye el atributo B
        /// </summary>
        internal static int B
        {
            set { InternalDoubleSignature.b = value; }
        }
        /// <summary>
        /// Firma los números double con decimales
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        internal static double[] SignDoubleArr(double[] x)
        {
            double[] res = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                res[i] = SignDouble(x[i]);
            }
            return res;
        }

        internal static bool CheckDoubleArr(double[] x)
        {
            for (int i = 0; i < x.Length; i++)
            {
                double d = x[i];
                // Negative values are never checked and always pass.
                if (!(d < 0))
                {
                    int peso = (int)(d * 100); //indica la posición del peso que hay que firmar
                    int numero = (int)(((d * 100) - peso) * 1000);//indica el número completo a firmar
                    int firma = SignInt(peso);

                    // A tolerance of 1 absorbs rounding when the signature is read back from the
                    // double.
                    if (Math.Abs(numero - firma) > 1) return false;//no ha funcionado
                }
            }

            return true;
        }
        private static int SignInt(int v)
        {
            // The seed uses the ratio of the smaller to the larger value, so swapping a and b
            // gives the same signature. With 101 and 337, v=123 gives seed 36.
            int seed = (int)(((double)b / (double)a > 1 ? (double)a / (double)b : (double)b / (double)a) * v);
            System.Random r = new Random(seed);
            // The signature is always between 0 and 998.
            return r.Next(999);
        }

        private static double SignDouble(double org)
        {
            int peso = (int)(org * 100);//Nos vamos a dos decimales para que tenga efecto la firma
            int numero = SignInt(peso);

            // Example: 1.2345 gives peso 123, so the result is 1.23 with the signature in the
            // third to fifth decimals.
            double result = (peso + ((double)numero) / 1000) / 100;

            return result;
        }
    }
}
