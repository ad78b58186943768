/*
 * One method that takes a Selection and returns nothing.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IDisplaySelectionInfo
    {
        void DisplaySelectionInfo(Selection selection);
    }
}
