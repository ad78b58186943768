using System;

namespace ZenlaVo.Common.Types.Interfaces
{
    /// <summary>
    /// Esta implementación por defecto no ajusta las fechas a ningún código.
    /// </summary>
    public class DefaultDateTimeService : IDateTimeService
    {
        #region IDateTimeService Members

        /// <summary>
        /// Devuelve la fecha original ya que es un servicio por defecto.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public DateTime GetDateTime(string code, DateTime dateTime)
        {
            // Returns the input unchanged for any code, null included.
            return dateTime;
        }

        /// <summary>
        /// Devuelve la una constante porque no dispone de un nombre de campo de filtro
        /// </summary>
        /// <returns></returns>
        public string GetFilterColumnName()
        {
            // An empty name signals that there is no filter column.
            return "";
        }

        /// <summary>
        /// Devuelve un array de objetos ya que es un servicio por defecto.
        /// </summary>
        /// <returns></returns>
        public string[] GetAllCodes()
        {
            // Returns a new empty array on each call, never null.
            return new string[0];
        }

        /// <summary>
        /// Devuelve el nombre del fichero que desde el que se cargarán los datos de código y fecha.
        /// </summary>
        public string FileName { get; set; }
        #endregion
    }
}
