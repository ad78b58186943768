/*
 * Opens files into an IProvider using a title, a filter and a multi-select flag, and returns
 * success as a bool.
 */
namespace ZenlaVo.Common.Types.Providers
{
    public interface IOpenFileProvider
    {
        bool Open(IProvider provider, string title, string filter, bool multiSelect);
        bool CheckFileExists { get; set; }
        bool AsReadOnly { get; }
    }
}
