/*
 * Maps string keys to WMTS layer summaries, inheriting all storage and lookup from Dictionary, and
 * on construction also fills a private set of thirteen strings read from StringTable.
 */
using Bratetia.Image.WMTS;
using System.Collections.Generic;
namespace Metadata
{
    
    internal class LayerKeyMap : Dictionary<string, Bratetia.Image.WMTS.InfoWmtsLayer>
    {
        /// <summary>
        /// Being a HashSet, any strings StringTable returns twice are kept only once.
        /// </summary>
        private HashSet<string> knownKeys;

        public LayerKeyMap()
        {
            knownKeys = new HashSet<string>();
            // Each entry is fetched by its numeric index at construction time.
            knownKeys.Add(StringTable.bp(3286));
            knownKeys.Add(StringTable.bp(3297));
            knownKeys.Add(StringTable.bp(3308));
            knownKeys.Add(StringTable.bp(3374));
            knownKeys.Add(StringTable.bp(3385));
            knownKeys.Add(StringTable.bp(3396));
            knownKeys.Add(StringTable.bp(3407));
            knownKeys.Add(StringTable.bp(3418));
            knownKeys.Add(StringTable.bp(3363));
            knownKeys.Add(StringTable.bp(3352));
            knownKeys.Add(StringTable.bp(3341));
            knownKeys.Add(StringTable.bp(3330));
            knownKeys.Add(StringTable.bp(3319));
        }
    }
}
