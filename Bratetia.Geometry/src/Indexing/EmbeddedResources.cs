/*
 * The static constructor loads all bytes of one manifest resource of the executing assembly into
 * resourceBytes.
 */
using System;
using System.Text;
using System.IO;

using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Resources;
using Microsoft.Win32;

namespace Indexing
{
    partial class EmbeddedResources
    {
        internal static readonly byte[] resourceBytes = null;
        static EmbeddedResources()
        {
            if (resourceBytes != null) return;
            // The resource name is kept Base64-encoded and decoded as UTF-8 before the lookup.
            string s = "VHJhZ3NhdGVjLkdlb21ldHJ5VHJhZ3NhdGVjLkdlb21ldHJ5";
            byte[] b0 = System.Convert.FromBase64String(s);
            s = System.Text.Encoding.UTF8.GetString(b0, 0, b0.Length);
            Stream dl = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(s);
            // ReadAll returns an empty array when no resource is found, so resourceBytes ends up
            // non-null.
            resourceBytes = StreamBuffer.ReadAll(dl);
            return;
        }
    }
}
