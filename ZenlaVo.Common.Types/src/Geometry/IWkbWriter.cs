/*
 * Encodes an IGeometryShape as well-known binary to bytes or a stream; IgnoreGeometrySRID is a
 * settable switch.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Geometry
{
    public interface IWkbWriter
    {   
        bool IgnoreGeometrySRID { get; set; }
        byte[] Write(IGeometryShape geometry);
        void Write(IGeometryShape geometry, Stream stream);
    }
}
