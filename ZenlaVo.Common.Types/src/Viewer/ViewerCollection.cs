/*
 * Keeps a list of viewers, refreshes them together, and drops each viewer when it raises
 * ViewClosing. Adding, removing and the refresh snapshot each lock the list, while enumeration
 * returns the live list's enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using ZenlaVo.Common.Types.Interfaces.Viewers;

namespace ZenlaVo.Common.Types.Viewer {
    public class ViewerCollection : IViewerCollection, IEnumerable<IViewer> {
        private readonly List<IViewer> viewers = new List<IViewer>();


        /// <summary>
        /// Refreshes viewers in the order they were added.
        /// </summary>
        public void Refresh(bool reloadData) {
            List<IViewer> copy;
            lock (viewers) {
                // The snapshot lets a viewer that closes during its refresh remove itself without
                // changing the list being iterated, and viewers refresh outside the lock.
                copy = new List<IViewer>(viewers);
            }
            foreach (var v in copy) {
                v.Refresh(reloadData);
            }
        }

        public void AddViewer(IViewer v) {
            // A closing viewer removes itself. OnViewerClosing also unsubscribes, so the
            // collection keeps no reference to it.
            v.ViewClosing += OnViewerClosing;
            lock (viewers) {
                viewers.Add(v);
            }
        }

        public void OnViewerClosing(IViewer v) {
            v.ViewClosing -= OnViewerClosing;
            RemoveViewer(v);
        }

        public void RemoveViewer(IViewer viewer) {
            lock (viewers) {
                // A viewer not in the list is simply ignored.
                viewers.Remove(viewer);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            // A viewer added or removed during enumeration makes this enumerator throw.
            return viewers.GetEnumerator();
        }

        public IEnumerator<IViewer> GetEnumerator() {
            return viewers.GetEnumerator();
        }
    }
}
