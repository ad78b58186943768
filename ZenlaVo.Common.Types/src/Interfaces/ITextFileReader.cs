/*
 * Returns a text file's content as one string, given its path.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface ITextFileReader 
    {
        string Read(string filePath);
    }
}
