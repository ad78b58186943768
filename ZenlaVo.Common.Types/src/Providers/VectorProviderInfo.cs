namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Información sobre el proveedor de datos vectoriales.
    /// </summary>
    public class VectorProviderInfo
    {
        #region Constructors

        /// <summary>
        /// Both hints default on: layers may be chosen when opening, and the provider is shown
        /// interactively.
        /// </summary>
        public VectorProviderInfo()
        {
            HintAllowSelectLayersOnOpen = true;
            InteractiveUsage = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Establece si el destino de datos es el visor de datos o no.
        /// </summary>
        public bool InteractiveUsage { get; set; }

        /// <summary>
        /// Nombre del proveedor.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Nombre a mostrar del proveedor.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Version del proveedor.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Establece si un proveedor utiliza operaciones que dependen del tiempo.
        /// </summary>
        public bool SupportsTemporality { get; set; }

        /// <summary>
        /// Indica si se permite seleccionar capas al abrir/añadir/conectar un proveedor. Es importante que el proveedor compruebe que es así, ya que si tiene valor false, puede que no haya sido llamado por UI en esa situación.
        /// </summary>
        public bool HintAllowSelectLayersOnOpen { get; set; }

        /// <summary>
        /// Indica si se permite cambiar la selección de capas un proveedor ya conectado.
        /// </summary>
        public bool HintAllowReselectLayers { get; set; }

        /// <summary>
        /// Indica si el proveedor está abierto en modo solo lectura o no.
        /// </summary>
        public bool ReadOnly { get; set; }

        #endregion
    }
}
