using System;
using System.Collections.Generic;
using System.IO;
using Internals;

namespace Bratetia.Data
{
    /// <summary>
    /// Block cache shared by the paged files of the data cache: reads and writes go through
    /// blocks of BlockSize bytes kept in memory up to the size given, the least recently used
    /// block leaving first; changed blocks are written back when they leave or on flush.
    /// </summary>
    public class IOdisk
    {
        public readonly uint BlockSize;
        private readonly int maxBlocks;
        private readonly List<FileStream> files = new List<FileStream>();
        private readonly Dictionary<long, LinkedListNode<CacheBlock>> blocks = new Dictionary<long, LinkedListNode<CacheBlock>>();
        private readonly LinkedList<CacheBlock> lru = new LinkedList<CacheBlock>();

        /// <summary>-2 once a read or write of a file has failed.</summary>
        public short status;
        public int RequestCount, ReadCount, LookupCount, MatchCount, ValidateCount, ProbeCount;
        /// <summary>Time, in ticks, spent by the callers reading through this cache.</summary>
        public long TotalLength;

        /// <param name="cacheBytes">Memory the blocks may take.</param>
        /// <param name="blockSize">Bytes of a block.</param>
        /// <param name="numFiles">Files expected to share the cache.</param>
        public IOdisk(long cacheBytes, uint blockSize, int numFiles)
        {
            BlockSize = blockSize;
            maxBlocks = (int)Math.Max(numFiles + 1, cacheBytes / blockSize);
        }

        /// <summary>Registers a file and returns the handle its reads and writes use.</summary>
        public short nFile(FileStream stream)
        {
            files.Add(stream);
            return (short)(files.Count - 1);
        }

        private static long Key(short file, ulong blockPosition)
        {
            return ((long)file << 48) ^ (long)blockPosition;
        }

        /// <summary>The block holding position pos of the file, read from the file when not in memory.</summary>
        internal CacheBlock GetBlock(short file, ulong pos, FileStream stream, int mode)
        {
            ulong start = pos - pos % BlockSize;
            long key = Key(file, start);
            LookupCount++;
            LinkedListNode<CacheBlock> node;
            if (blocks.TryGetValue(key, out node))
            {
                MatchCount++;
                lru.Remove(node);
                lru.AddFirst(node);
                return node.Value;
            }
            CacheBlock block = new CacheBlock(file, start, BlockSize);
            try
            {
                if ((long)start < stream.Length)
                {
                    stream.Seek((long)start, SeekOrigin.Begin);
                    int read = 0, n;
                    while (read < block.Data.Length && (n = stream.Read(block.Data, read, block.Data.Length - read)) > 0)
                        read += n;
                    ReadCount++;
                }
            }
            catch (IOException)
            {
                status = -2;
                throw;
            }
            if (blocks.Count >= maxBlocks)
                Evict(lru.Last);
            node = lru.AddFirst(block);
            blocks[key] = node;
            return block;
        }

        private void Evict(LinkedListNode<CacheBlock> node)
        {
            Write(node.Value);
            lru.Remove(node);
            blocks.Remove(Key(node.Value.File, node.Value.FilePosition));
            ProbeCount++;
        }

        private void Write(CacheBlock block)
        {
            if (!block.Dirty)
                return;
            try
            {
                FileStream stream = files[block.File];
                stream.Seek((long)block.FilePosition, SeekOrigin.Begin);
                stream.Write(block.Data, 0, block.Data.Length);
            }
            catch (IOException)
            {
                status = -2;
                throw;
            }
            block.Dirty = false;
            ValidateCount++;
        }

        /// <summary>
        /// Reads (op 0) or writes (op 1) len bytes at position pos of the file. A write to a page of
        /// a file in a transaction first saves the page for rollback.
        /// </summary>
        public short ReadW(short op, short file, ulong pos, byte[] buffer, uint len, StreamPag owner)
        {
            RequestCount++;
            FileStream stream = files[file];
            uint done = 0;
            while (done < len)
            {
                CacheBlock block = GetBlock(file, pos + done, stream, 1);
                int offset = (int)(pos + done - block.FilePosition);
                int count = (int)Math.Min(len - done, BlockSize - (uint)offset);
                if (op == 0)
                {
                    System.Buffer.BlockCopy(block.Data, offset, buffer, (int)done, count);
                }
                else
                {
                    if (owner != null && file == owner.nfile)
                        owner.SaveToTransaction(block);
                    System.Buffer.BlockCopy(buffer, (int)done, block.Data, offset, count);
                    block.Dirty = true;
                }
                done += (uint)count;
            }
            return 0;
        }

        /// <summary>Writes back the changed blocks of a file; with release set, they also leave memory.</summary>
        public int flush(short file, int op, int release)
        {
            List<LinkedListNode<CacheBlock>> own = new List<LinkedListNode<CacheBlock>>();
            for (LinkedListNode<CacheBlock> node = lru.First; node != null; node = node.Next)
                if (node.Value.File == file)
                    own.Add(node);
            foreach (LinkedListNode<CacheBlock> node in own)
            {
                if (release != 0)
                    Evict(node);
                else
                    Write(node.Value);
            }
            if (file >= 0 && file < files.Count)
                files[file].Flush();
            return 0;
        }

        /// <summary>Writes back the changed blocks of a paged file and of its transaction file.</summary>
        public int flush(StreamPag stream, short op, int release)
        {
            if (stream.TransactionHandle >= 0)
                flush(stream.TransactionHandle, op, release);
            return flush(stream.nfile, op, release);
        }
    }
}
