/*
 * Data source with a URL, an integer ID and layer names; it opens synchronously or asynchronously
 * with a callback, and can be cancelled and unloaded.
 */
using System;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IProvider
    {
        Uri Url { get; set; }
        int ID { get; set; }

        // Nombre ó nombres de capa a visualizar
        string[] Layers { get; }

        bool Open();
        void OpenAsync(object userData, OpenAsyncCallback callback);
        void CancelRequest();
        void UnloadProvider();
    }
}
