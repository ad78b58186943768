/*
 * Holds an installed program's name and version and compares that version with another one.
 * Versions are dot-separated integers compared part by part over the shorter length. The first
 * differing part decides, and if all shared parts are equal the longer argument counts as later.
 */
using System;
using System.Windows.Forms;

namespace AddOnInstaller.Utils
{
    public class InstalledPrograms
    {
        public InstalledPrograms(string name, string version)
        {
            Name = name;
            Version = version;   
        }

        public string Name { get; set; }
        public string Version { get; set; }

        public bool IsLaterVersion(string version)
        {
            string[] v1 = Version.Split('.');
            string[] v2 = version.Split('.');

            // Example: "1.10" against "1.9" compares 1=1, then 10>9 and returns false. "1.2"
            // against "1.2.1" ties over two parts and returns true at the length check.
            int largo = (v1.Length < v2.Length) ? v1.Length : v2.Length;

            for (int i = 0; i < largo; i++)
            {
                try {
                    int v1i = int.Parse(v1[i]);
                    int v2i = int.Parse(v2[i]);

                    if (v1i > v2i)
                        return false;
                    if (v1i < v2i)
                        return true;
                }
                catch
                {
                    // A part that int.Parse rejects, such as "1b", stops the comparison here and
                    // treats the version as not later.
                    MessageBox.Show("Imposible comparar la version instalada: " + Version + " con la version a instalar: " + version);
                    return false;
                }
            }
            if (v2.Length > v1.Length)
                return true;
            return false;
        }
    }
}
