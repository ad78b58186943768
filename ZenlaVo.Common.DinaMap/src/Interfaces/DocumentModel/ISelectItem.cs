/*
 * Select takes a title, a description, an untyped list and the current item, and returns an
 * object.
 */
using System.Collections;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ISelectItem
    {
        object Select(string title, string description, IList list, object selectedItem);
    }
}
