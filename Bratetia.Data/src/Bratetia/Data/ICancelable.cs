namespace Bratetia.Data
{
    /// <summary>A data source whose running request can be cancelled.</summary>
    public interface ICancelable
    {
        void CancelCurrentRequest();
    }
}
