using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Bratetia.Data;

namespace Internals
{
    /// <summary>
    /// The external index of one table (".inx"): for each cache unit holding the table (up to
    /// SlotCount), a hash of the values of the table's first index, pointing at the elements in
    /// that unit's file. Written by ManCache.reIndex, attached to the units by readIndexEXtern.
    /// </summary>
    internal partial class EntryBatch
    {
        private readonly List<ElemDat> sources = new List<ElemDat>();
        private readonly List<ulong> lastPositions = new List<ulong>();

        /// <summary>Size of the header at the start of the file.</summary>
        internal static int HeaderSize()
        {
            return 2 + 4 + SlotCount * (8 + 8 + 1 + 1);
        }

        /// <summary>Starts a page for each unit holding the table with an index; returns how many.</summary>
        internal int StartPages(long table, CacheUnit[] units, short nunit, int maxElem, StreamPag sp)
        {
            for (short i = 0; i < nunit && Depth < SlotCount; i++)
            {
                foreach (ElemDat e in units[i].elemData)
                {
                    if (e == null || e.entityName != table.ToString() || e.groupIndex.Count == 0)
                        continue;
                    CachePage page = new CachePage(1, (fIndex)e.groupIndex[0], 0, Math.Max(1, maxElem), sp, 0);
                    page.Kind = e.nTable;
                    Keys[Depth] = (ulong)units[i].head.creationDate.Ticks;
                    Pages[Depth++] = page;
                    sources.Add(e);
                    lastPositions.Add(e.posFileBuff);
                }
            }
            return Depth;
        }

        /// <summary>Adds the row just read, under the values of the index, to the page of the unit it came from.</summary>
        internal void AddRow(object parameters, DataRow row)
        {
            for (int i = 0; i < sources.Count; i++)
            {
                ElemDat e = sources[i];
                if (e.posFileBuff == lastPositions[i])
                    continue;
                lastPositions[i] = e.posFileBuff;
                CachePage page = Pages[i];
                string key = "";
                tabCampos last = null;
                foreach (tabCampos field in page.FileIndex.fields)
                {
                    key += row[field.name].ToString();
                    last = field;
                }
                e.SetKeyFromString(key, page.FileIndex, last, page.HashIndex.maxHat);
                int length = last.KeyBytes == null ? 0 : last.KeyBytes.Length;
                page.HashIndex.putHashDirect(last.key, e.posFileBuff, e.nTable, (byte)page.Sequence, last.KeyBytes, 0, length, 1);
                Generation++;
                return;
            }
        }

        /// <summary>Writes the pages, then the header at pos.</summary>
        internal int Write(StreamPag sp, int pos)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(Depth);
            bw.Write(Generation);
            for (int i = 0; i < Depth; i++)
            {
                Pages[i].HashIndex.write(sp);
                bw.Write(Keys[i]);
                bw.Write(Pages[i].HashIndex.posFic);
                bw.Write((byte)Pages[i].Sequence);
                bw.Write(Pages[i].Kind);
            }
            return sp.writeD((ulong)pos, ms.GetBuffer(), (int)ms.Length);
        }

        /// <summary>Reads the header and the pages of an index file.</summary>
        internal void Read(StreamPag sp)
        {
            byte[] header = new byte[HeaderSize()];
            sp.readD(0, header, header.Length, null);
            BinaryReader br = new BinaryReader(new MemoryStream(header));
            Depth = br.ReadInt16();
            Generation = br.ReadUInt32();
            for (int i = 0; i < Depth; i++)
            {
                Keys[i] = br.ReadUInt64();
                ulong hashPosition = br.ReadUInt64();
                CachePage page = new CachePage(0, null, 0, 0, sp, 0);
                page.Sequence = br.ReadByte();
                page.Kind = br.ReadByte();
                page.HashIndex.Load(sp, hashPosition, 0, 0);
                Pages[i] = page;
            }
        }

        /// <summary>Hands each page to the index of the table in the unit it was made for.</summary>
        internal void AttachPages(CacheUnit[] units, short nunit)
        {
            for (int i = 0; i < Depth; i++)
            {
                for (short j = 0; j < nunit; j++)
                {
                    if ((ulong)units[j].head.creationDate.Ticks != Keys[i] || Pages[i].Kind >= units[j].elemData.Length)
                        continue;
                    ElemDat e = units[j].elemData[Pages[i].Kind];
                    if (e == null || e.groupIndex.Count <= Pages[i].Sequence)
                        continue;
                    fIndex index = (fIndex)e.groupIndex[Pages[i].Sequence];
                    Pages[i].FileIndex = index;
                    index.IndexRef = new CacheEntry(e, 0, DateTime.Now, Pages[i], 0);
                }
            }
        }
    }
}
