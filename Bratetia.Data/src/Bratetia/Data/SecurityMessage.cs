namespace Bratetia.Data
{
    /// <summary>The kinds of connection the ASPX server is asked about.</summary>
    internal static class SecurityMessage
    {
        internal const string strObtainingMasterConectionInformation = "strObtainingMasterConectionInformation";
        internal const string strNotModificationsCheckOut = "strNotModificationsCheckOut";
    }

    /// <summary>What the ASPX server answers to a connection check.</summary>
    internal static class SecurityConstants
    {
        internal const string strConnectionSuccessExceptionText = "strConnectionSuccessExceptionText";
        internal const string strConnectionErrorExceptionText = "No se ha podido conectar con ";
    }
}
