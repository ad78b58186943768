/*
 * Returns chosen file paths, given a description, a filter, a root folder and a multi-select flag.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface ISelectFileService 
    {
        string[] Execute(string description, string filter,string root, bool multiSelect);
    }
}
