/*
 * Parses well-known binary into an IGeometryShape, from a byte array or a stream.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Geometry
{
    public interface IWkbReader
    {
        IGeometryShape Read(byte[] data);
        IGeometryShape Read(Stream stream);
    }
}
