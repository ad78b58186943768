/*
 * A notification component that does nothing. Each Begin returns a NotificationRegion bound to
 * this component. When the region calls back through SendMessage or End, nothing happens, so a
 * message is only kept in the region's Message property.
 */
namespace ZenlaVo.Common.Types.Interfaces
{
    public class DefaultNotificationComponent : INotification
    {
        #region INotification Members

        public NotificationRegion Begin(string msg)
        {
            NotificationRegion result = new NotificationRegion(this);
            // The region stores the message and then calls back into the empty SendMessage below.
            result.SendMessage(msg);
            return result;
        }

        public NotificationRegion Begin(int ID)
        {
            return new NotificationRegion(this) { ID = ID };
        }

        public NotificationRegion Begin(int ID, string msg)
        {
            NotificationRegion result = new NotificationRegion(this) { ID = ID };
            result.SendMessage(msg);
            return result;
        }

        public void SendMessage(NotificationRegion region)
        {
        }

        public void End(NotificationRegion region)
        {
            //no hace falta hacer nada.
        }

        /// <summary>
        /// Cancelar todas las operaciones activas en el componente
        /// </summary>
        public void Cancel()
        {
            // no es necesario este método.
        }
        #endregion
    }
}
