using System;
using System.Collections.Generic;
using System.IO;
using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// Hash index of a cache file: for each key (a bucket below maxHat) the positions of the
    /// elements that hold it, with their table, their index and, when stored, the bytes of the key.
    /// Built while the cache is created, written after the data (posFic) and loaded to look
    /// elements up.
    /// </summary>
    public class ManHash
    {
        private class Entry
        {
            internal ulong Position;
            internal byte Table;
            internal byte Index;
            internal byte[] Bytes;
        }

        /// <summary>Number of buckets: every key is below it.</summary>
        public uint maxHat;
        /// <summary>Position in the file where the index was written.</summary>
        public ulong posFic;
        private Dictionary<uint, List<Entry>> buckets = new Dictionary<uint, List<Entry>>();

        public ManHash(short tam)
        {
        }

        public ManHash(short tam, uint size, StreamPag sp, uint unused1, uint unused2)
        {
            maxHat = Math.Max(1u, size);
        }

        private int Add(uint key, ulong position, byte table, byte index, byte[] bytes)
        {
            List<Entry> bucket;
            if (!buckets.TryGetValue(key % maxHat, out bucket))
                buckets[key % maxHat] = bucket = new List<Entry>();
            bucket.Add(new Entry { Position = position, Table = table, Index = index, Bytes = bytes });
            return 0;
        }

        /// <summary>Adds an element under the key, with the len bytes of the field at posBuff of buf.</summary>
        public int putHash(uint key, byte[] buf, int posBuff, byte len, ulong position, byte table, byte index)
        {
            byte[] bytes = new byte[len];
            Buffer.BlockCopy(buf, posBuff, bytes, 0, len);
            return Add(key, position, table, index, bytes);
        }

        /// <summary>Adds an element under the key; with withBytes set, len bytes of keyBytes are kept with it.</summary>
        public int putHashDirect(uint key, ulong position, byte table, byte index, byte[] keyBytes, int offset, int len, int withBytes)
        {
            byte[] bytes = null;
            if (withBytes != 0)
            {
                bytes = new byte[len];
                if (len > 0)
                    Buffer.BlockCopy(keyBytes, offset, bytes, 0, len);
            }
            return Add(key, position, table, index, bytes);
        }

        /// <summary>Writes the index at the end of the file; its position is left in posFic.</summary>
        public int write(StreamPag sp)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(0);
            bw.Write(maxHat);
            bw.Write(buckets.Count);
            foreach (KeyValuePair<uint, List<Entry>> bucket in buckets)
            {
                bw.Write(bucket.Key);
                bw.Write(bucket.Value.Count);
                foreach (Entry entry in bucket.Value)
                {
                    bw.Write(entry.Position);
                    bw.Write(entry.Table);
                    bw.Write(entry.Index);
                    bw.Write(entry.Bytes == null ? -1 : entry.Bytes.Length);
                    if (entry.Bytes != null)
                        bw.Write(entry.Bytes);
                }
            }
            bw.Flush();
            byte[] bytes = ms.ToArray();
            Buffer.BlockCopy(BitConverter.GetBytes(bytes.Length), 0, bytes, 0, 4);
            posFic = sp.reserve((uint)bytes.Length, 1);
            sp.writeD(posFic, bytes, bytes.Length);
            return 0;
        }

        /// <summary>Loads the index written at pos; 1 when there is none.</summary>
        public int Load(StreamPag sp, ulong pos, int unused1, int unused2)
        {
            if (pos == 0)
                return 1;
            byte[] bytes = new byte[sp.readD(pos)];
            sp.readD(pos, bytes, bytes.Length, null);
            BinaryReader br = new BinaryReader(new MemoryStream(bytes));
            br.ReadInt32();
            maxHat = br.ReadUInt32();
            posFic = pos;
            buckets = new Dictionary<uint, List<Entry>>();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                uint key = br.ReadUInt32();
                int n = br.ReadInt32();
                List<Entry> bucket = new List<Entry>(n);
                for (int j = 0; j < n; j++)
                {
                    Entry entry = new Entry { Position = br.ReadUInt64(), Table = br.ReadByte(), Index = br.ReadByte() };
                    int len = br.ReadInt32();
                    entry.Bytes = len < 0 ? null : br.ReadBytes(len);
                    bucket.Add(entry);
                }
                buckets[key] = bucket;
            }
            return 0;
        }

        private static bool SameBytes(byte[] stored, byte[] wanted)
        {
            if (stored == null)
                return true;
            int length = wanted == null ? 0 : wanted.Length;
            if (stored.Length > length)
                return false;
            for (int i = 0; i < stored.Length; i++)
                if (stored[i] != wanted[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Reads into e every element of its table found under the key by its index number, whose
        /// stored bytes match keyBytes, and hands each to the cache unit.
        /// </summary>
        internal short ReadMatches(uint key, byte[] keyBytes, ElemDat e, CacheUnit man, short typeIndex, byte index, CachePage page)
        {
            List<Entry> bucket;
            if (maxHat == 0 || !buckets.TryGetValue(key % maxHat, out bucket))
                return 0;
            foreach (Entry entry in bucket)
            {
                if (entry.Table != e.nTable || entry.Index != index || !SameBytes(entry.Bytes, keyBytes))
                    continue;
                if (e.read(man.pageStream, entry.Position) != 0)
                    return 1;
                man.ProcessElement(e, null);
            }
            return 0;
        }
    }
}
