/*
 * Compresses a file given its path and exposes a FileExtension string.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface ICompressor
    {
        void Compress(string filePath);
        string FileExtension { get; } 
    }
}
