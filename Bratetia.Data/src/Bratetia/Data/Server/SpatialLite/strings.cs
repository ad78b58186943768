/*
 * Fixed texts the SQLite server uses to describe its own access.
 */
namespace Bratetia.Data.Server.SpatialLite
{
    /// <summary>Texts the SpatiaLite server shows of itself.</summary>
    internal static class strings
    {
        /// <summary>
        /// Ends in a colon and a space, ready for a text to follow.
        /// </summary>
        internal const string accesBaseDatosLocalSQLITE = "Acceso a base de datos local SQLite: ";
        internal const string operationDescriptionSQLiteParametrosConexion = "Acceso a base de datos local SQLite sin parámetros de conexión";
    }
}
