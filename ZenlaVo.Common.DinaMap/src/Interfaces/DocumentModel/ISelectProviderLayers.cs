/*
 * Picks layer names either as a return value, or through a callback taking a string array and an
 * object, with userData passed alongside.
 */
using System;
namespace ZenlaVo.Common.DinaMap.Interfaces.DocumentModel
{
    public interface ISelectProviderLayers
    {
        string[] SelectLayers(string[] layers);

        void SelectLayersAsync(string[] layers, object userData, Action<string[], object> callback);
    }
}
