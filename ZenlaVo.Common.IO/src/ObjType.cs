/*
 * Byte-sized tags for value kinds: null, boolean, signed and unsigned integers, char, string,
 * floating point, DateTime and other.
 */
namespace ZenlaVo.Common.IO
{
    internal enum ObjType : byte
    {
        nullType,
        boolType,
        byteType,
        uint16Type,
        uint32Type,
        uint64Type,
        sbyteType,
        int16Type,
        int32Type,
        int64Type,
        charType,
        stringType,
        singleType,
        doubleType,
        dateTimeType,
        otherType
    }
}
