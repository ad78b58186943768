using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Edit
{
    /// <summary>
    /// Cambios de los comandos
    /// </summary>
    public class EditStepChanges
    {
        private readonly Dictionary<LayerMetadata, GeometryEditOperations> data;

        /// <summary>
        /// Constructor de la clase <see cref="EditStepChanges"/>
        /// </summary>
        public EditStepChanges()
        {
            data = new Dictionary<LayerMetadata, GeometryEditOperations>();
        }

        /// <summary>
        /// Añade un diccionario de datos
        /// </summary>
        public void AddOperations(LayerMetadata metadata, GeometryEditOperations geo)
        {
            // Dictionary.Add throws ArgumentException if the layer already has operations.
            data.Add(metadata, geo);
        }

        /// <summary>
        /// Obtiene un Geometry EditOperation según la metadata de la capa pasada como parámetro
        /// </summary>
        public GeometryEditOperations GetOperations(LayerMetadata metadata)
        {
            GeometryEditOperations res;
            // Returns null for a layer with no recorded operations.
            return data.TryGetValue(metadata, out res) ? res : (null);
        }
    }
}
