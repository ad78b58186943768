using System.Xml.Serialization;

namespace ZenlaVo.Common.Types.Net
{
    /// <summary>
    /// Clase base para contener las preferencias de conexión web.
    /// </summary>
    public abstract class PreferencesBase
    {
        /// <summary>
        /// Abstract root of the connection and proxy preference types. It declares no members of
        /// its own.
        /// </summary>
        protected PreferencesBase()
        {
        }
    }
}
