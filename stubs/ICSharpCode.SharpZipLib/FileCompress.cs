// Stand-in for ICSharpCode.SharpZipLib.Tfc.FileCompress: compresses a file into a zip archive
// beside it, named after it with ".zip" added.
using System.IO;
using System.IO.Compression;

namespace ICSharpCode.SharpZipLib.Tfc
{
    public class FileCompress
    {
        public void CompressFile(string fileName)
        {
            using (FileStream output = new FileStream(fileName + ".zip", FileMode.Create))
            using (ZipArchive archive = new ZipArchive(output, ZipArchiveMode.Create))
            using (Stream entry = archive.CreateEntry(Path.GetFileName(fileName)).Open())
            using (FileStream input = File.OpenRead(fileName))
                input.CopyTo(entry);
        }
    }
}
