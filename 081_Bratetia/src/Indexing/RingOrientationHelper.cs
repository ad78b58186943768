using Microsoft.SqlServer.Types;


namespace Indexing
{
    /// <summary>
    /// No members, so any call such as CheckRingOrientation cannot resolve against this class.
    /// </summary>
    internal class RingOrientationHelper
    {
    }
}
