namespace ZenlaVo.Common.Image.StdRemoteImageSource
{
    /// <summary>
    /// Clase para agregar ruido en los números del array double
    /// </summary>
    public class DoubleSignature
    {
        /// <summary>
        /// Establece el valor A
        /// </summary>
        public static int A
        {
            // Sets shared static state. The signer and the checker must use the same A and B, and
            // a change affects every later call in the process.
            set { InternalDoubleSignature.A = value; }
        }
        /// <summary>
        /// Establece el valor B
        /// </summary>
        public static int B
        {
            set { InternalDoubleSignature.B = value; }
        }

        /// <summary>
        /// Firma los números del array
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double[] SignDoubleArr(double[] x)
        {
            // Returns a new array and leaves the input unchanged.
            return InternalDoubleSignature.SignDoubleArr(x);
        }

        /// <summary>
        /// Comprueba que la firma del array es correcta
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static bool CheckDoubleArr(double[] x)
        {
            return InternalDoubleSignature.CheckDoubleArr(x);
        }

    }
}
