using System.IO;
using Microsoft.Win32;

namespace Indexing
{
    /// <summary>
    /// Static buffers and IL offset bounds. Min and max start inverted so the first value recorded
    /// replaces both.
    /// </summary>
    class StreamBuffer
    {
        private static MemoryStream exp_block;
        private static MemoryStream exe_block;
        private static object temporary_block;
        private static int min_ilOffset;
        private static int max_ilOffset;

        static StreamBuffer()
        {
            min_ilOffset = int.MaxValue;
            max_ilOffset = int.MinValue;
            exp_block = null;
            exe_block = null;
            temporary_block = new object();
        }

        /// <summary>
        /// All the bytes of the stream; none when there is no stream (a resource not found).
        /// </summary>
        internal static byte[] ReadAll(Stream stream)
        {
            if (stream == null)
                return new byte[0];
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
