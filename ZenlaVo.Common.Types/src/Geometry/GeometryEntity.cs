using System;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Entidad grafica
    /// </summary>    
    public class GeometryEntity : IGeometryEntity
    {
        #region Variables
        /// <summary>
        /// Shared counter for all layers; it is not thread-safe and restarts at zero with each
        /// process.
        /// </summary>
        private static int nextGeometryID = 0;
        #endregion

        #region Propiedades
        /// <summary>
        /// Datos de la forma de la entidad geométrica
        /// </summary>
        public IGeometryShape Shape { get; set; }

        /// <summary>
        /// Tipo de la entidad geométrica
        /// </summary>
        public GeometryType Type
        {
            get
            {
                if (Shape == null)
                    return GeometryType.None;
                return Shape.Type;
            }
        }

        /// <summary>
        /// Indica si la entidad es solo lectura.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Returns a new ID for Object (internal ID). 
		/// </summary>
        /// <param name="storeID">ID de la capa asociada a la entidad</param>
		/// <returns></returns>
		/// <remarks>
        /// La gestión de IDs debe realizarse siempre mediante la propiedad ID.
        /// Asignar un ID directamente puede provocar errores de ID duplicados.
		/// </remarks>
        public static long GetNewID(long storeID)
        {
            // The layer id goes in the high 32 bits and the counter in the low bits; e.g. storeID
            // 3, counter 5 gives 12884901893. The counter overflowing would go negative.
            return (storeID << 32) + nextGeometryID++;
        }

	    /// <summary>
	    /// Identificador único de la entidad geométrica
	    /// </summary>
	    public long ID { get; set; }

	    #endregion

        #region Metodos
        public object[] Attributes { get; set; }
        public GeometryEntity()
        {
            ReadOnly = false;

        }
        public GeometryEntity(IGeometryShape shape)
        {
            Shape = shape;
            ReadOnly = false;

        }
        public GeometryEntity(IGeometryShape shape, LayerMetadata metadata)
        {
            Shape = shape;
            ReadOnly = metadata.ReadOnly;
            // An empty attribute array is sized to the layer's attribute count, so name lookups by
            // index stay in range.
            Attributes = new object[metadata.AttributeInfos.Length];
        }
        public GeometryEntity(IGeometryShape shape, LayerMetadata metadata, object[] attributes)
        {
            Shape = shape;
            ReadOnly = metadata.ReadOnly;
            // Given attributes are copied, not shared; a null falls back to an empty array sized
            // to the layer.
            Attributes = attributes != null ? Helpers.CloneAttributes(attributes) : new object[metadata.AttributeInfos.Length];
        }
        public GeometryEntity(IGeometryShape shape, bool readOnly, object[] attributes)
        {
            Shape = shape;
            ReadOnly = readOnly;
            Attributes = Helpers.CloneAttributes(attributes);
        }
	    public IGeometryEntity Clone()
        {
            // The ID is copied, not regenerated, so the clone has the same identity as the source.
            // Parent is not copied.
            return new GeometryEntity()
            {
                Shape = Shape == null ? null : Shape.Clone(),
                ReadOnly = ReadOnly,
                ID = ID,
                Attributes = Helpers.CloneAttributes(Attributes),
            };
        }

        public IGeometryEntity Parent { get; set; }
	    #endregion
    }
}
