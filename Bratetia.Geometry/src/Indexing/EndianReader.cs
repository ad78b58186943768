using System;
using System.IO;
using NetTopologySuite.Geometries;

namespace Indexing
{
    /// <summary>
    /// Clase reader de objetos binarios.
    /// </summary>
    internal partial class EndianReader : IDisposable
    {
        private BinaryReader _reader;
        private bool _flipEndian;
        private ReadBytesDelegate _readFlippedBytes;

        /// <summary>
        /// Determines the Endianness of the reader.
        /// </summary>
        /// <param name="input">A byte stream.</param>
        /// <param name="endianness">Specifies the endianness of the underlying stream</param>
        public EndianReader(Stream input, Mode endianness)
        {
            // The stream is also kept unwrapped so callers can reach it directly.
            BaseStream = input;
            _reader = new BinaryReader(input);
            // Bytes are flipped only when the stream order differs from the machine order, e.g.
            // big-endian data on a little-endian CPU.
            if (endianness == Mode.MSB)
                _flipEndian = BitConverter.IsLittleEndian;
            else if (endianness == Mode.LSB)
                _flipEndian = !BitConverter.IsLittleEndian;
            // Choosing the read method once here avoids testing the endian flag on every read.
            if (_flipEndian)
                _readFlippedBytes = ReadBytesInFlippedOrder;
            else
                _readFlippedBytes = ReadBytes;
        }

        #region Properties

        /// <summary>
        /// The underlying stream which may have been buffered.
        /// </summary>
        public Stream BaseStream { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Closes the reader.
        /// </summary>
        public void Dispose()
        {
            // Disposing the BinaryReader also closes the stream passed in.
            _reader.Dispose();
        }
        #endregion

        private delegate byte[] ReadBytesDelegate(int count);
    }
}
