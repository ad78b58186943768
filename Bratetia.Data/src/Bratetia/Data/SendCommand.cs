using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace Bratetia.Data
{
    /// <summary>
    /// Writes a request of the ASPX data access: the header naming the remote method, the
    /// exchange version and whether the body is compressed, then each value under its key. Values
    /// keep their type (and a DataSet its schema), so the flags some callers pass change nothing.
    /// </summary>
    internal class SendCommand
    {
        private readonly Stream stream;
        private readonly Stream body;
        private readonly BinaryWriter writer;
        private readonly BinaryFormatter formatter = new BinaryFormatter();

        public SendCommand(Stream stream, string header, int numCommands, byte compression, short version)
        {
            this.stream = stream;
            BinaryWriter headWriter = new BinaryWriter(stream);
            headWriter.Write(header);
            headWriter.Write(numCommands);
            headWriter.Write(compression);
            headWriter.Write(version);
            headWriter.Flush();
            body = compression == (byte)AccesoASPX.AspxCompressionType.Compress ? new DeflateStream(stream, CompressionMode.Compress, true) : stream;
            writer = new BinaryWriter(body);
        }

        public void Send(string key, object value, bool flag1 = false, bool flag2 = false)
        {
            writer.Write(true);
            writer.Write(key);
            writer.Flush();
            formatter.Serialize(body, value ?? System.DBNull.Value);
        }

        /// <summary>Ends the request; the stream stays open when closeStream is false.</summary>
        public void Close(bool closeStream = true)
        {
            writer.Write(false);
            writer.Flush();
            if (body != stream)
                body.Dispose();
            stream.Flush();
            if (closeStream)
                stream.Close();
        }
    }
}
