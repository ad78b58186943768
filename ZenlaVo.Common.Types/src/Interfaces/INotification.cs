/*
 * Progress notifications in regions: Begin opens a NotificationRegion from a message, an ID or
 * both, and that region is then passed to SendMessage and End.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public interface INotification
    {
        NotificationRegion Begin(string msg);
        NotificationRegion Begin(int notifID);
        NotificationRegion Begin(int notifID, string msg);
        void SendMessage(NotificationRegion region);
        void End(NotificationRegion region);
        void Cancel();
    }
}
