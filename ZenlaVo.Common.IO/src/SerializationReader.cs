/*
 * Reads values that carry a one-byte type tag ahead of their payload, built on BinaryReader.
 * ReadObject reads the tag, dispatches to the matching primitive read and returns the value boxed.
 * ReadList and ReadDictionary read an untagged Int32 count and then tagged elements through
 * ReadObject. Instances come only from the GetReader factories.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenlaVo.Common.IO
{
    public class SerializationReader : BinaryReader
    {
        private SerializationReader(Stream s) : base(s)
        {
        }

        public static SerializationReader GetReader(byte[] byteArray)
        {
            var s = new MemoryStream(byteArray);
            return new SerializationReader(s);
        }

        public static SerializationReader GetReader(Stream stream)
        {
            // A BinaryReader built this way closes the passed stream when the reader is disposed.
            return new SerializationReader(stream);
        }

        public override string ReadString()
        {
            // Consumes one tag byte. Any tag other than the string tag returns null without
            // reading a payload. ReadObject calls base.ReadString because it has already consumed
            // the tag.
            if (this.ReadByte() == (byte)ObjType.stringType)
            {
                return base.ReadString();
            }
            return null;
        }

        public DateTime ReadDateTime()
        {
            // The payload is a raw Int64 tick count with no tag. Ticks outside DateTime's range
            // throw ArgumentOutOfRangeException, which ReadObject does not catch.
            return new DateTime(this.ReadInt64());
        }

        public IList<T> ReadList<T>()
        {
            IList<T> list = null;
            int num = this.ReadInt32();
            // A negative count yields a null list and 0 an empty one. Each element is unboxed with
            // (T), so its tagged type must match T exactly.
            if (num >= 0)
            {
                list = new List<T>();
                for (int index = 0; index < num; ++index)
                    list.Add((T)this.ReadObject());
            }
            return list;
        }

        public IDictionary<T, U> ReadDictionary<T, U>()
        {
            IDictionary<T, U> dictionary = null;
            int num = this.ReadInt32();
            if (num >= 0)
            {
                dictionary = new Dictionary<T, U>();
                for (int index = 0; index < num; ++index)
                    dictionary[(T)this.ReadObject()] = (U)this.ReadObject();
            }
            return dictionary;
        }

        #region Public

        public object ReadObject()
        {
            object rt = null;

            try
            {
                // The tag is read first. An unrecognised tag matches no case and yields null after
                // consuming only that byte.
                ObjType t = (ObjType)ReadByte();

                switch (t)
                {
                    case ObjType.boolType:
                        rt = this.ReadBoolean();
                        break;
                    case ObjType.byteType:
                        rt = this.ReadByte();
                        break;
                    case ObjType.uint16Type:
                        rt = this.ReadUInt16();
                        break;
                    case ObjType.uint32Type:
                        rt = this.ReadUInt32();
                        break;
                    case ObjType.uint64Type:
                        rt = this.ReadUInt64();
                        break;
                    case ObjType.sbyteType:
                        rt = this.ReadSByte();
                        break;
                    case ObjType.int16Type:
                        rt = this.ReadInt16();
                        break;
                    case ObjType.int32Type:
                        rt = this.ReadInt32();
                        break;
                    case ObjType.int64Type:
                        rt = this.ReadInt64();
                        break;
                    case ObjType.charType:
                        rt = this.ReadChar();
                        break;
                    case ObjType.stringType:
                        rt = base.ReadString();
                        break;
                    case ObjType.singleType:
                        rt = this.ReadSingle();
                        break;
                    case ObjType.doubleType:
                        rt = this.ReadDouble();
                        break;
                    case ObjType.dateTimeType:
                        rt = this.ReadDateTime();
                        break;
                }
            }
            catch (EndOfStreamException)
            {
                // Reaching the end of the stream anywhere, even partway through a payload, gives
                // null; other exceptions propagate.
                rt = null;
            }

            return rt;
        }
        #endregion
    }
}
