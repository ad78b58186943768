using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Data
{
    /// <summary>
    /// Colección de tablas temáticas.
    /// </summary>
    [XmlType("Views")]
    public class DataSourceViewCollection : List<DataSourceView>
    {
        /// <summary>
        /// Obtiene la tabla temática especificada por su nombre.
        /// </summary>
        /// <param name="name">Nombre de la tabla temática.</param>
        /// <returns>Tabla temática.</returns>
        public DataSourceView this[string name]
        {
            // Never returns null; an unknown name throws from IndexOf.
            get { return this[IndexOf(name)]; }
        }

        /// <summary>
        /// Obtiene el índice de la tabla tematica especificado por su nombre.
        /// </summary>
        /// <param name="name">Nombre de la tabla.</param>
        /// <returns>Índice de la tabla.</returns>
        public int IndexOf(string name)
        {
            for (var i = 0; i < Count; ++i)
                if (Helpers.Compare(this[i].Name, name, true) == 0)
                    return i;
            throw new Exception(MSG_ViewDoesNotExist + " " + name);
        }

        private static string MSG_ViewDoesNotExist;
        static DataSourceViewCollection()
        {
            MSG_ViewDoesNotExist = "No existe la vista";

            Helpers.TranslateMessages<DataSourceViewCollection>();
        }
    }
}
