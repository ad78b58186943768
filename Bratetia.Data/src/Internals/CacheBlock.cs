namespace Internals
{
    /// <summary>One block of a file held in memory by IOdisk.</summary>
    internal class CacheBlock
    {
        internal readonly short File;
        /// <summary>Position of the block's first byte in its file.</summary>
        internal readonly ulong FilePosition;
        internal readonly byte[] Data;
        internal bool Dirty;

        internal CacheBlock(short file, ulong filePosition, uint size)
        {
            File = file;
            FilePosition = filePosition;
            Data = new byte[size];
        }

        /// <summary>Takes the contents of another block, to be written back to this block's file.</summary>
        internal void CopyFrom(CacheBlock source)
        {
            System.Buffer.BlockCopy(source.Data, 0, Data, 0, System.Math.Min(Data.Length, source.Data.Length));
            Dirty = true;
        }
    }
}
