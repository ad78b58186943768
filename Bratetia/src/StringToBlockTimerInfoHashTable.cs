/*
 * Names a string-keyed dictionary of BlockTimerInfo values and adds no members.
 */
namespace Bratetia
{
    public class StringToBlockTimerInfoHashTable : System.Collections.Generic.Dictionary<string, BlockTimerInfo>
    { }
}
