/*
 * Declares five parameterless methods, each returning a file name as a String.
 */
using System;

namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ILayerIO
    {
        String GetSaveAsFileName();
        String GetShapeFileName();
        String GetKMLFileName();
        String GetCroquisFileName();
        String GetCroquisWKTFileName();
    }
}
