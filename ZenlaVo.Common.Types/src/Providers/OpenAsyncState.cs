#region Imports

using System;

#endregion

namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Objeto que se utiliza como estado al abrir asincronamente un proveedor de datos.
    /// </summary>
    public class OpenAsyncState
    {
        #region Propeties

        /// <summary>
        /// Proveedor de datos que se ha abierto.
        /// </summary>
        public IProvider Provider { get; set; }

        /// <summary>
        /// Objeto de datos que contiene información usuario sobre la apertura del proveedor.
        /// </summary>
        public object UserData { get; set; }

        /// <summary>
        /// Resultado de abrir el proveedor.
        /// </summary>
        public bool Result { get; set; }

        /// <summary>
        /// Release exception received from open provider process.
        /// </summary>
        public Exception Exception { get; set; }

        #endregion
    }
}
