/*
 * Shortens column names to a maximum length and makes them unique regardless of case, appending a
 * zero-padded counter to repeats. The overloads without a Hashtable track names in a static table
 * shared by every call in the process. The Hashtable overloads use the caller's table, so their
 * names are unique only within that table.
 */
using System;
using System.Collections;

namespace Bratetia.DataServer.Shape
{
	/// <summary>
	/// Summary description for NamesLenght8Manager.
	/// </summary>
	public class NamesLength8Manager
	{
        private static Hashtable names = new Hashtable();
		
		public NamesLength8Manager()
		{
		}

        public static string CheckNameIntegrity(string name) 
        {
            return CheckNameIntegrity(name, 8);
        }

        public static string CheckNameIntegrity(string name, int lenght) 
        {
            // A long name with an underscore becomes its first 3 characters plus the 2 after the
            // first underscore, so RIVER_NAME_LONG gives RIVNA. When fewer than 2 characters
            // follow the underscore, the rest from the underscore on is used, so ABCDEFGH_X gives
            // ABC_X.
            if (name.Length > lenght){
                int found = name.IndexOf("_", 0, name.Length);
                if(found>-1){
                    string newName = name.Substring(0, 3);

                    if (found + 3 <= name.Length)
                        newName += name.Substring(found + 1, 2); 
                    else
                        newName += name.Substring(found, name.Length - found);

                    name = newName;
                }else
                    name = name.Substring(0,lenght);
            }

            // Keys are upper-cased; the first use keeps the caller's casing and stores counter 0.
            if (!names.ContainsKey(name.ToUpper()))
            {
                names.Add(name.ToUpper(), 0);
            }
            else
            {
                string key = name.ToUpper();
                int repeatName = (int)names[key];

                //NOMBRE1_3DIGITOS
                string prefix = key.Substring(0, Math.Min(name.Length, lenght - 3));
                // Repeats count up from the stored counter: ROADS seen a second time with length 8
                // gives ROADS001, and a third time ROADS002.
                do
                {
                    repeatName++;
                    name = prefix + repeatName.ToString().PadLeft(3, '0');
                } while (names.ContainsKey(name));
                names[key] = repeatName;

                // The generated name is registered too. The counter advances until the name is
                // not already present.
                names.Add(name,0);
            }
            
            return name;
        }

        public static string CheckNameIntegrity(string name, Hashtable h) 
        {
            return CheckNameIntegrity(name,h,8);
        }
        public static string CheckNameIntegrity(string name, Hashtable h,int length)
        {
            if (name.Length > length)
            {
                name = name.Substring(0, length);

            }

            if (!h.ContainsKey((name.ToUpper())))
            {
                h.Add(name.ToUpper(), 0);
            }
            else
            {
                string key = name.ToUpper();
                int repeatName = (int)h[key];
                // NOMBRE_2DIGITOS
                string prefix = key.Substring(0, Math.Min(name.Length, length - 2));
                // Same scheme after plain truncation, with a 2-digit counter: Distance repeated
                // with length 8 gives DISTAN01.
                do
                {
                    repeatName++;
                    name = prefix + repeatName.ToString().PadLeft(2, '0');
                } while (h.ContainsKey(name));
                h[key] = repeatName;

                h.Add(name, 0);
            }

            return name;
        }
    }
}
