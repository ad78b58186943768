using System;
using System.IO;

namespace ZenlaVo.Common.IO
{
    /// <summary>
    /// Writes what SerializationReader reads: each WriteObject value is a one-byte ObjType tag
    /// followed by that type's BinaryWriter payload.
    /// </summary>
    public class SerializationWriter : BinaryWriter
    {
        private SerializationWriter(Stream s) : base(s)
        {
        }

        /// <summary>
        /// Writes to a new MemoryStream, read back through BaseStream.
        /// </summary>
        public static SerializationWriter GetWriter()
        {
            return new SerializationWriter(new MemoryStream());
        }

        /// <summary>
        /// Null gets the null tag; a type the reader does not know gets only the other tag, which
        /// the reader reads back as null.
        /// </summary>
        public void WriteObject(object obj)
        {
            if (obj == null) { Write((byte)ObjType.nullType); return; }

            switch (Type.GetTypeCode(obj.GetType()))
            {
                case TypeCode.Boolean: Write((byte)ObjType.boolType); Write((bool)obj); break;
                case TypeCode.Byte: Write((byte)ObjType.byteType); Write((byte)obj); break;
                case TypeCode.UInt16: Write((byte)ObjType.uint16Type); Write((ushort)obj); break;
                case TypeCode.UInt32: Write((byte)ObjType.uint32Type); Write((uint)obj); break;
                case TypeCode.UInt64: Write((byte)ObjType.uint64Type); Write((ulong)obj); break;
                case TypeCode.SByte: Write((byte)ObjType.sbyteType); Write((sbyte)obj); break;
                case TypeCode.Int16: Write((byte)ObjType.int16Type); Write((short)obj); break;
                case TypeCode.Int32: Write((byte)ObjType.int32Type); Write((int)obj); break;
                case TypeCode.Int64: Write((byte)ObjType.int64Type); Write((long)obj); break;
                case TypeCode.Char: Write((byte)ObjType.charType); Write((char)obj); break;
                case TypeCode.String: Write((byte)ObjType.stringType); Write((string)obj); break;
                case TypeCode.Single: Write((byte)ObjType.singleType); Write((float)obj); break;
                case TypeCode.Double: Write((byte)ObjType.doubleType); Write((double)obj); break;
                case TypeCode.DateTime: Write((byte)ObjType.dateTimeType); Write(((DateTime)obj).Ticks); break;
                default: Write((byte)ObjType.otherType); break;
            }
        }
    }
}
