using System;

namespace ZenlaVo.Common.Types {
    /// <summary>
    /// Excepción manejada por la clase ExceptionHandler ignorando cualquier información (no muestra nada al usuario, ni registra en el log).
    /// Se utiliza cuando queremos lanzar una excepción en respuesta a cualquier acción pero no queremos que se muestre al usuario.
    /// </summary>
    public class SilentException : Exception {
        /// <summary>
        /// It carries the default message and no inner exception.
        /// </summary>
        public SilentException() : base() {
        }
    }
}
