namespace Internals
{
    /// <summary>What the catalogue says is done with a spatial index; nothing reads it beyond carrying it.</summary>
    internal enum OperationKind
    {
        None
    }
}
