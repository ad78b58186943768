/*
 * Maps lower-cased column type names to the short type codes declared below, building the lookup
 * table on first use. findFormat returns 0 for an unknown name and turns a character type of
 * length 1 into t_char1.
 */
using System;
using System.Collections;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Bratetia.Data
{
	public class format_extract
	{
		public format_extract()
		{}

		public static short t_char = 0;
        public static short t_int4 = 1;
		public static short t_date = 4;
		public static short t_arrbytes = 20;
        public static short t_byte = 5;
        public static short t_short = 7;
        public static short t_double = 6;
        public static short t_single = 16;
        public static short t_char1 = 10;
        public static short t_bit=9;
        public static short t_int64 = 3;

		/// <summary>
		/// Built by the first findFormat call, with each type name lower-cased as its key.
		/// </summary>
		private static Hashtable pc = null;

		public static void gen_format_extract()
		{
            pc = new Hashtable();
            pc.Add(lang.tag0022.ToLower(), t_char);
            pc.Add(lang.tag0023.ToLower(), t_short);
            pc.Add(lang.tag0024.ToLower(), t_int4);
            pc.Add(lang.tag0025.ToLower(), t_bit);
            pc.Add(lang.tag0026.ToLower(), t_byte);
            pc.Add(lang.tag0027.ToLower(), t_arrbytes);
            pc.Add(lang.tag0028.ToLower(), t_date);
            pc.Add(lang.tag0029.ToLower(), t_double);
            pc.Add(lang.tag0030.ToLower(), t_single);
            pc.Add(lang.tag0031.ToLower(), t_int64);
		}
		
		/// <summary>
		/// Unknown names return 0, the same value as t_char, so a caller cannot tell them apart.
		/// The length is checked only for t_char: null or DBNull keeps t_char, a value converting
		/// to 1 gives t_char1 (10), and a non-numeric value makes Convert.ToInt64 throw.
		/// </summary>
		public static short findFormat(string tip,object len)
		{
			if(pc == null)
			{
				gen_format_extract();
			}
            Object fr = pc[tip.ToLower()];// Buscamos el tipo
            if (fr != null)
            {
                if ((short)fr == t_char)// Si el tipo es cadena
                {
                    if (len != null)// Si el tamaño no es vacio
                    {
                        if (len != System.DBNull.Value)// Si el tamaño no es nulo
                        {
                            if (Convert.ToInt64(len) == 1)// Si el tamaño es 1
                            {
                                fr = t_char1;// Indicamos que la cadena es de longitud 1
                            }
                        }
                    }
                }
                return (short)fr;
            }
            else
            {
                return 0;
            }
		}
	  
	}
}
