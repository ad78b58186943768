using System;
using Bratetia.Geometry;
using Bratetia.Globalization;

namespace Bratetia.Data
{
    /// <summary>
    /// Información sobre la capa del SIU
    /// </summary>
    public class DataInfo
    {
        /// <summary>
        /// Defaults to an empty string, but the constructor always overwrites it, possibly with
        /// null.
        /// </summary>
        string name = "";
        GType type;
        long id;
        string serverId;
        string source;
        string tableName;

        /// <summary>
        /// XSistence para LayerInfo
        /// </summary>
        /// <param name="name">Nombre de la capa</param>
        public DataInfo(string name, GType type, long id, string serverId, string source, string tableName)
        {
            this.tableName = tableName;
            this.name = name;
            this.type = type;
            this.id = id;
            this.source = source;
            this.serverId = serverId;
        }

        /// <summary>
        /// Nombre real de la tabla que contiene los datos físicos, podria ser X_ID_CAPA
        /// </summary>
        public string TableName { get { return tableName; } }

        /// <summary>
        /// Nombre de la capa
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Tipo de geometría 
        /// </summary>
        public GType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Identificador de la capa
        /// </summary>
        public long Id
        {
            get
            {

                return id;
            }
        }

        /// <summary>
        /// Identificador del servidor al que pertenece esta capa
        /// </summary>
        public string ServerId
        {
            get
            {
                return serverId;
            }
        }

        /// <summary>
        /// Fuente de datos de la que se extraen los datos
        /// </summary>
        public string Source { get { return source; } }
    }


    /// <summary>
    /// Pairs a layer, a bounding box and a date. The fields are public and can be changed after
    /// construction.
    /// </summary>
    public class AreaOfInterest
    {
        /// <summary>
        /// Identificador de la capa
        /// </summary>
        public long idLayer;

        /// <summary>
        /// Box de la capa
        /// </summary>
        public XBox gb;

        /// <summary>
        /// Fecha de la capa
        /// </summary>
        public DateTime date;

        public AreaOfInterest(long lyr, XBox gbo, DateTime dt) { idLayer = lyr; gb = gbo; date = dt; }
    }

    /// <summary>
    /// Plain data holder for a relation between a parent layer and a child layer. All fields are
    /// public and left at default values until set.
    /// </summary>
    public class RelationInfo
    {
        public long id_relation;
        public long capa_padre;
        public long capa_hijo;
        public short tipo_relacion;
        public bool opcional;
        public bool repetible;
    }

    /// <summary>
    /// Excepción que es lanzada cuando se dispara el límite de recuperación de datos (número de filas)
    /// </summary>
    public class RowsLimitException : Exception
    {
        /// <summary>
        /// Constructor de la excepción
        /// </summary>
        /// <param name="mensaje">Mensaje a mostrar</param>
        public RowsLimitException(string mensaje) : base(mensaje) { }
        /// <summary>
        /// The parameterless constructor uses a translated fixed message about a download that is
        /// too large.
        /// </summary>
        public RowsLimitException() : base(Translator.T("Operación abortada por descarga demasiado voluminosa ")) { }
    }


    /// <summary>
    /// Excepción que es lanzada cuando el Datacallback devuelve CALLBACK_INTERRUPT
    /// </summary>
    public class RowsLimitCallbackException : Exception
    {
        /// <summary>
        /// Constructor de la excepción
        /// </summary>
        /// <param name="mensaje">Mensaje a mostrar</param>
        public RowsLimitCallbackException(string mensaje) : base(mensaje) { }

    }
}
