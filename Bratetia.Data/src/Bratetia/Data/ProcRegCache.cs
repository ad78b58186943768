namespace Bratetia.Data
{
    /// <summary>Handles each element read from the cache while extracting (CacheCreate is one).</summary>
    public interface ProcRegCache
    {
        short procReg(ElemDat eDat);
    }
}
