/*
 * Plain data holder pairing a long size with an integer array.
 */
namespace Bratetia.Data
{
    public class FileHeader
    {
        public long Size;
        public int[] Box;
    }
}
