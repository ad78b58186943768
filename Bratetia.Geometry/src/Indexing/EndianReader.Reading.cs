using System;

namespace Indexing
{
    /// <summary>
    /// The reading half of EndianReader: values are read in the stream's byte order.
    /// </summary>
    internal partial class EndianReader
    {
        public int ReadInt32()
        {
            return BitConverter.ToInt32(_readFlippedBytes(4), 0);
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(_readFlippedBytes(8), 0);
        }

        public void Close()
        {
            Dispose();
        }

        private byte[] ReadBytes(int count)
        {
            return _reader.ReadBytes(count);
        }

        private byte[] ReadBytesInFlippedOrder(int count)
        {
            byte[] bytes = _reader.ReadBytes(count);
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
