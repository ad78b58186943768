/*
 * Checks that ViewerCollection lets another thread add a viewer while Refresh is calling the
 * viewers. A stub viewer runs a callback from Refresh; the callback adds a viewer from a second
 * thread and waits for it. The refresh must therefore neither block the adding thread nor fail
 * when the collection changes underneath it.
 */
using System;
using System.Linq;
using System.Threading;
using ZenlaVo.Common.Types.Interfaces.Viewers;
using ZenlaVo.Common.Types.Viewer;
using Xunit;

namespace Tests.ZenlaVoCommonTypes
{
    public class ViewerCollectionTests
    {
        /// <summary>
        /// Refresh only runs the Refreshing callback; ViewClosing is never raised.
        /// </summary>
        private sealed class Viewer : IViewer
        {
            public event ViewerEventHandler ViewClosing;
            public Action Refreshing;

            public void Refresh(bool reloadData)
            {
                if (Refreshing != null)
                    Refreshing();
            }
        }

        [Fact]
        public void AViewerAddedOnAnotherThreadWhileTheViewersRefreshDoesNotEndTheRefresh()
        {
            // As when the WMS provider refreshes the viewers on its own thread while the main
            // thread adds a loaded view's viewer.
            var viewers = new ViewerCollection();
            var added = new Viewer();
            viewers.AddViewer(new Viewer
            {
                Refreshing = () =>
                {
                    var main = new Thread(() => viewers.AddViewer(added));
                    main.Start();
                    // Join gives up after 5 seconds; false means AddViewer stayed blocked while
                    // the refresh was running.
                    Assert.True(main.Join(5000));
                }
            });

            viewers.Refresh(true);

            // The viewer added during the refresh is kept in the collection.
            Assert.Contains(added, viewers.ToList());
        }
    }
}
