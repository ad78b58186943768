#region

using System.Collections;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
    /// <summary>
    /// Componente editado con CustomCollectionElegible: la lista de elementos que se pueden elegir
    /// y la de los elegidos, que CustomCollectionElegibleForm rellena al aceptar.
    /// </summary>
    public interface IElegibleCollection
    {
        /// <summary>
        /// Recalcula ElegibleItems antes de mostrar el selector.
        /// </summary>
        void UpdateElegibleItems();

        IList ElegibleItems { get; }

        IList SelectedItems { get; }
    }
}
