/*
 * An enumerable set of viewers that can be added, removed, refreshed together and told when one
 * closes.
 */
using System.Collections.Generic;

namespace ZenlaVo.Common.Types.Interfaces.Viewers
{
    public interface IViewerCollection : IEnumerable<IViewer>
    {
        void Refresh(bool reloadData);

        void AddViewer(IViewer v);

        void OnViewerClosing(IViewer v);
        void RemoveViewer(IViewer viewer);
    }
}
