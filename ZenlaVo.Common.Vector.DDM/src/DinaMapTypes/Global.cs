/*
 * Shared constants and helpers for splitting colon-separated header and field text, parsing
 * versions, converting angles between degrees and radians, and rounding to a fixed decimal step.
 */
using System;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public static class Global {
        public const double EPSI = 0.000001;
        public const long InvEPSI = 1000000;

        public const int TOL = 10;

        /// <summary>
        /// Returns the trimmed text before the first colon and leaves the rest after it in texto.
        /// With no colon, the whole text is returned and texto becomes empty, and an empty field
        /// yields "-". For example, "a : b:c" returns "a" and leaves " b:c".
        /// </summary>
        public static string ExtraeCampo(ref string texto) {
            string aux;
            int i = texto.IndexOf(':');
            if (i < 0) {
                aux = texto;
                texto = "";
            } else {
                aux = texto.Substring(0, i);
                texto = texto.Substring(i + 1);
            }
            aux = aux.Trim();
            if (aux == "") {
                aux = "-";
            }
            return aux;
        }

        public static string TipoDM(string str) {
            int p = str.IndexOf(":");
            // If there is no colon, IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            return str.Substring(0, p).ToUpper();
        }

        public static string TipoFichero(string cabec) {
            int p = cabec.IndexOf(":");
            return cabec.Substring(0, p).ToUpper();
        }

        public static Version VersionFichero(string cabec) {
            int p = cabec.IndexOf(":");
            // If there is no colon, p is -1 and the whole string is parsed; System.Version throws
            // on text that is not a dotted number.
            cabec = cabec.Substring(p + 1);
            return new Version(cabec);
        }

        public static Version VersionDM(string str) {
            int p = str.IndexOf(":");
            str = str.Substring(p + 1);
            return new Version(str);
        }

        public static double Radianes(double a) {
            return a * 0.01745329251994;
        }

        public static double Grados(double a) {
            return a * 57.29577951308;
        }

        public static double TruncaDeci(double v, long div) {
            double i;
            double d = modf(v, out i);
            if (d > 0.0) {
                // Rounds the fraction to the nearest 1/div, with halves going away from zero. For
                // v = 2.345678 and div = 1000: 345.678 + 0.5 = 346.178, truncated to 346, result
                // 2.346. For v = -2.3456 and div = 100: -35.06 is truncated to -35, result -2.35.
                return i + (double)(long)((d + 0.5 / div) * div) / div;
            }
            return i + (double)(long)((d - 0.5 / div) * div) / div;
        }

        public static double modf(double x, out double ipart) {
            // Both parts keep the sign of x: for -2.75, ipart is -2 and the result is -0.75.
            ipart = Math.Truncate(x);
            return x - ipart;
        }

    }
}
