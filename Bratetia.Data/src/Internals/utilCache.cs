/*
 * Declares the in-memory records of a paged cache. A CacheEntry holds one element's data, slot,
 * weight, timestamp and owning CachePage. An EntryBatch holds SlotCount keys and page references,
 * with a reader and writer over one shared buffer. A CachePage holds up to 1024 entries and builds
 * its hash index in its constructor.
 */
using System;
using System.IO;
using Bratetia.Data;

namespace Internals
{
    internal class CacheEntry
    {
        internal System.DateTime Timestamp;
        internal System.DateTime ExpiresAt;
        internal int Weight;
        internal int Slot;
        internal short Flags;
        internal Bratetia.Data.StreamPag PageStream;
        internal Bratetia.Data.ElemDat ElementData;
        internal CachePage OwnerPage;

        /// <summary>
        /// Parameters map by position: lw becomes Slot, offs becomes Weight and lru becomes
        /// OwnerPage; ExpiresAt, Flags and PageStream keep their defaults.
        /// </summary>
        public CacheEntry(Bratetia.Data.ElemDat edat, int lw, DateTime hora, CachePage lru, int offs)
        {
            ElementData = edat;
            Slot = lw;
            Timestamp = hora;
            OwnerPage = lru;
            Weight = offs;
        }
    }
    internal partial class EntryBatch
    {
        internal short Depth;
        /// <summary>
        /// SlotCount is a static field, so it is set before any instance exists, and both arrays
        /// get 16 elements.
        /// </summary>
        internal ulong[] Keys = new ulong[(int)SlotCount];
        internal CachePage[] Pages = new CachePage[(int)SlotCount];
        MemoryStream buffer = new MemoryStream(2048);
        ManCache manager;

        BinaryWriter writer;
        BinaryReader reader;

        public EntryBatch(Bratetia.Data.ManCache padre, Bratetia.Data.StreamPag sp)
        {
            // The writer and reader share one buffer and therefore one stream position, so
            // switching between writing and reading needs the position reset.
            writer = new System.IO.BinaryWriter(buffer);
            reader = new System.IO.BinaryReader(buffer);
            manager = padre;
        }

        internal uint Generation;

        static short SlotCount = 16;
    }

    internal class CachePage
    {
        internal byte Kind;
        internal byte Mode;
        internal ulong Hash;
        internal DateTime Created = DateTime.Now;
        internal DateTime Modified = DateTime.Now;
        internal long Offset; //offsetReal
        internal short Sequence;
        internal CacheEntry[] Entries = new CacheEntry[1024];
        internal ManHash HashIndex;
        internal fIndex FileIndex;
        internal int EntryCount;
        internal bool IsDirty;

        /// <summary>
        /// The page's writer and reader share this buffer, which starts with 4096 bytes of
        /// capacity.
        /// </summary>
        MemoryStream pageBuffer = new MemoryStream(4096);
        BinaryWriter writer;
        BinaryReader reader;

        internal int Version = 1;

        public CachePage(short tam, fIndex f, long offsetReal, int tabdih, StreamPag strpag, long offset) //creacion del indice
        {
            writer = new System.IO.BinaryWriter(pageBuffer);
            reader = new System.IO.BinaryReader(pageBuffer);
            Offset = offset;
            FileIndex = f;
            Offset = offsetReal;
            EntryCount = tabdih;
            // A positive tabdih, also kept as EntryCount, builds the index from tam, tabdih and
            // strpag; zero or negative uses the one-argument ManHash constructor.
            if (tabdih > 0)           
                HashIndex = new ManHash(tam,(uint) tabdih,strpag,0u,0u);
            else
                HashIndex = new ManHash((short)0);
        }
    }
}

namespace Bratetia.Data.CacheRead
{
    public class utilCache
    {
    }
}
