namespace Bratetia.Data
{
    /// <summary>A data source that can say which layers it holds for a box.</summary>
    public interface ICacheManager
    {
        /// <summary>One flag per layer: true where the source holds that layer for the box.</summary>
        bool[] TryLayerBox(long[] capas, int[] caja);
    }
}
