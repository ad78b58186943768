/*
 * A refreshable view whose ViewClosing event hands the closing IViewer to its handlers.
 */
namespace ZenlaVo.Common.Types.Interfaces.Viewers
{
    public delegate void ViewerEventHandler(IViewer viewer);

    public interface IViewer
    {
        event ViewerEventHandler ViewClosing;

        void Refresh(bool reloadData);
    }
}
