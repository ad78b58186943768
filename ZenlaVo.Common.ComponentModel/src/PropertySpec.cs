#region

using System;
using System.Drawing.Design;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
    /// <summary>
    /// Clase que gestiona las propiedades que aparecen
    /// en el componente PropertyGrid
    /// </summary>
    public class PropertySpec
    {
        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public PropertySpec()
        {
        }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public PropertySpec(string name, Type type)
        {
            // Name is the key PropertyTable stores values under. GetByName returns the first
            // match, so a duplicate name hides later specs.
            Name = name;
            Type = type;
        }

        #region "Propiedades"

        /// <summary>
        /// Propiedad que obtiene o establece el nombre
        /// a visualizar en el componente PropertyGrid
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Propiedad que obtiene o establece el tipo
        /// a visualizar en el componente PropertyGrid
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Propiedad que obtiene o establece el nombre
        /// a visualizar
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Propiedad que obtiene o establece el grupo
        /// a visualizar
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Propiedad que obtiene o establece la descripción
        /// a visualizar
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Extra attributes to attach to the property.
        /// </summary>
        public Attribute[] Attributes { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>
        /// Held as a string, not as a Type.
        /// </summary>
        public string TypeConverter { get; set; }

        /// <summary>
        /// FileNameTypeEditorEx builds its filter from the descriptor's display name, so it needs a
        /// name ending in a parenthesised pattern.
        /// </summary>
        public UITypeEditor Editor { get; set; }

        #endregion
    }
}
