/*
 * Maps column names to the short role codes declared below through a table built on first use;
 * findType returns 0 for any name not in it. Two different names map to dn_surfaceprrimeter.
 */
using System;
using System.Collections;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Bratetia.Data
{
	public class types_extract
	{
        public types_extract()
		{}
        public static short dn_oid = 1;  
        public static short dn_initialdate = 2;
        public static short dn_enddate = 3;
        public static short dn_version = 4;
        public static short dn_x1 = 11;
        public static short dn_y1 = 12;
        public static short dn_x2 = 13;
        public static short dn_y2 = 14;
        public static short dn_geom=20;
        public static short provincia = 50;
        public static short municipio = 51;
        public static short dn_surfaceprrimeter = 6;
		public static short dn_x = 21;
		public static short dn_y = 22;
        private static Hashtable tb = null;
    
        /// <summary>
        /// Keys are stored as given while findType lower-cases the name it looks up, so only keys
        /// that are already lower case can match; a repeated key makes Hashtable.Add throw.
        /// </summary>
        public static void gen_types_extract()
        {   
            
			tb  = new Hashtable();
            tb.Add (lang.tag0006 , dn_oid ) ;
            tb.Add (lang.tag0007 , dn_initialdate ) ;
            tb.Add (lang.tag0008 , dn_enddate ) ;
            tb.Add (lang.tag0009 , dn_version ) ;
            tb.Add (lang.tag0010 , dn_x1 ) ;
            tb.Add (lang.tag0011 , dn_y1 ) ;
            tb.Add (lang.tag0012 , dn_x2 ) ;
            tb.Add (lang.tag0013 , dn_y2 ) ;
            tb.Add (lang.tag0014 , dn_geom ) ;
            tb.Add (lang.tag004 , provincia ) ;
            tb.Add (lang.tag005 , municipio ) ;
            tb.Add (lang.tag0015 , dn_surfaceprrimeter ) ;
            tb.Add (lang.tag0016 , dn_surfaceprrimeter ) ;
			tb.Add (lang.tag0019 , dn_x ) ;
			tb.Add (lang.tag0020 , dn_y ) ;
            
            
        }

        /// <summary>
        /// Returns 0 for an unknown name; no declared code is 0, so 0 always means no match. A null
        /// cname throws on ToLower.
        /// </summary>
        public static short findType(string cname)
        {
			if(tb == null)
            {
				gen_types_extract();
			}
			Object typ = tb[cname.ToLower()];
            if (typ != null)
            {
                return (short)typ;
            }
            else
            {
                return 0;
            }
        }
  
	}
}
