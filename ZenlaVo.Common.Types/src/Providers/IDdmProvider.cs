namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Proveedor vectorial de archivos DDM; se abre en el hilo que lo pide
    /// </summary>
    public interface IDdmProvider : IVectorProvider
    {
    }
}
