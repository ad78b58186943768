namespace Bratetia.Data
{
    /// <summary>The actions a save of data carries.</summary>
    internal static class AD
    {
        internal enum ActionCodes : short
        {
            ActionNotSpecified = 0,
            Upload = 1
        }
    }

    /// <summary>The kinds of user of a data server.</summary>
    internal enum TipoUsuario
    {
        USER = 0,
        SERVER = 1
    }
}
