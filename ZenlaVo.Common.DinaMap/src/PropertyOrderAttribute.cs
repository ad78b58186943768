using System;


namespace ZenlaVo.Common.DinaMap
{
    /// <summary>
    /// Atributo para decorar propiedades de los objetos
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {  
        /// <summary>
        /// Orden de la propiedad que nos permite ordenar las propiedades
        /// </summary>
        public int Order { get; private set; }
 
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="order">Orden de la propiedad</param>
        public PropertyOrderAttribute(int order)
        {
            // Any int is allowed; negative values place the property before unmarked ones, which
            // use 0.
            Order = order;
        }
    }
}
