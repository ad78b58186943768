using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    /// <summary>
    /// Esta clase se usa para identificar un segmento de proceso notificado y ser usada
    /// desde interfaces de usuario para mostrar el mensaje actual y gestionar el rendimiento en
    /// proceso
    /// </summary>
    public class NotificationRegion : IDisposable
    {
        /// <summary>
        /// Crea una nueva instancia de notificación.
        /// El inicio de este elemento es el punto actual en la ejecución.
        /// </summary>
        /// <param name="notification">Componente asociado de notificaciones</param>
        public NotificationRegion(INotification notification)
        {
            Notification = notification;
        }

        /// <summary>
        /// Devuelve la instancia al componente notificador
        /// </summary>
        public INotification Notification { get; private set; }
        /// <summary>
        /// Indica si el proceso ha sido cancelado o no. Este valor sólo se alterará 
        /// por causas externas cuando el componente emita la notificación. Para gestionar
        /// la notificación debe añadirse un agregador de eventos para capturar la notificación.
        /// </summary>
        public bool Cancelled
        {
            get
            {
                return cancelled;
            }
            set
            {
                // Fires only on a change to true. Setting true again, or setting false, raises
                // nothing.
                if (cancelled != value)
                {
                    cancelled = value;
                    if (cancelled)
                    {
                        // No null check is needed because the event starts with an empty delegate.
                        NotificationCancelled(this, EventArgs.Empty);
                    }
                }
            }
        }

        private bool cancelled;

        public int ID { get; set; }
        /// <summary>
        /// Mensaje que indica el estado del proceso actual
        /// </summary>
        public string Message { get; private set; }


        /// <summary>
        /// Enviar un mensaje de notificación
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessage(string msg)
        {
            // Message is stored before the component is told, so the component reads the new text
            // from the region.
            Message = msg;
            if (Notification != null)
            {
                Notification.SendMessage(this);
            }
        }


        public void SendMessage(string fmt, params object[] args)
        {
            // Formatted before anything is stored, so a bad format string throws and Message keeps
            // its old value. For example ("{0} de {1}", 3, 10) gives "3 de 10".
            Message = string.Format(fmt, args);
            if (Notification != null)
            {
                Notification.SendMessage(this);
            }
        }

        /// <summary>
        /// Finaliza el proceso actual. Desde este momento este elemento no debe ser usado
        /// y será eliminado por el recolector de basura.
        /// </summary>
        public void Dispose()
        {
            // Ends the region with its component only once. Notification is then null, so a second
            // Dispose does nothing and later SendMessage calls only update Message.
            if (Notification != null)
            {
                Notification.End(this);
                Notification = null;
            }
        }
        /// <summary>
        /// MOdifica el comportamiento de <c>ToString()</c> para devolver el mensaje de texto del
        /// elemento.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Never returns null. With no message sent, the result is empty text.
            return Message ?? "";
        }

        /// <summary>
        /// Suceso emitido cuando algún componente asociado cancela el proceso actual
        /// </summary>
        public event EventHandler NotificationCancelled = delegate { };
    }
}
