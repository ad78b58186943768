#region Using directives.

using System;

#endregion

namespace ZenlaVo.Common.DinaMap.WinForms
{
    /// <summary>
    /// Define el comportamiento básico que deben tener las clases que implementen ILayerConfigurator.
    /// </summary>
    public interface ILayerConfigurator
    {
        /// <summary>
        /// Muestra el ILayerConfigurator
        /// </summary>
        void Show();

        /// <summary>
        /// Obtiene si es visible.
        /// </summary>
        bool Visible { get; }

        /// <summary>
        /// Evento que se produce cuando se cambia el valor de la propiedad Visible
        /// </summary>
        event EventHandler VisibleChanged;

        /// <summary>
        /// Refrescar el árbol
        /// </summary>
        void RefreshTree();
    }
}
