namespace Bratetia.Data
{
    /// <summary>A file data provider (GenericDataProvider and the servers built on it).</summary>
    public interface IGenericDataProvider
    {
    }

    /// <summary>What a file data server built on GenericDataProvider must implement.</summary>
    public interface IGenericDataProviderMustImplement
    {
    }
}
