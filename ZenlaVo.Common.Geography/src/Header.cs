/*
 * Reads one fixed-layout binary header into public fields, in one strict sequence. Each value
 * follows an 8-character label that is read and discarded. Integer values are followed by an extra
 * 4-byte word. The reader must already sit at the start of the header, and the field reads cannot
 * be reordered.
 */
namespace ZenlaVo.Common.Geography
{
    using System.IO;

    public class Header
    {
        public int NUM_OREC;
        public int NUM_SREC;
        public int NUM_FILE;
        public string GS_TYPE;
        public string VERSION;
        public string SYSTEM_F;
        public string SYSTEM_T;
        public double MAJOR_F;
        public double MINOR_F;
        public double MAJOR_T;
        public double MINOR_T;

        public void Read(BinaryReader reader)
        {
            // Discards the label in front of the value.
            reader.ReadChars(8);

            NUM_OREC = reader.ReadInt32();
            // Skips the 4-byte word after each integer so the next label lines up.
            reader.ReadInt32();
            reader.ReadChars(8);

            NUM_SREC = reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadChars(8);

            NUM_FILE = reader.ReadInt32();
            reader.ReadInt32();
            reader.ReadChars(8);

            // Text values keep any padding characters exactly as read; nothing is trimmed.
            GS_TYPE = new string(reader.ReadChars(8));
            reader.ReadChars(8);

            VERSION = new string(reader.ReadChars(8));
            reader.ReadChars(8);

            SYSTEM_F = new string(reader.ReadChars(8));
            reader.ReadChars(8);

            SYSTEM_T = new string(reader.ReadChars(8));
            reader.ReadChars(8);

            // Doubles are 8 bytes, so no padding word follows them.
            MAJOR_F = reader.ReadDouble();
            reader.ReadChars(8);

            MINOR_F = reader.ReadDouble();
            reader.ReadChars(8);

            MAJOR_T = reader.ReadDouble();
            reader.ReadChars(8);

            // Leaves the reader just past the last double, where the following data begins.
            MINOR_T = reader.ReadDouble();
        }
    }
}
