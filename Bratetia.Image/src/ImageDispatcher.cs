using System;
using Bratetia.Data;

namespace Bratetia.Image
{
    /// <summary>
    /// Serves the images of an image configuration, reading the guide-map data through the data
    /// configuration. Pooled by Bratetia.ObjectPool.ImageDispatcherObjectPool.
    /// </summary>
    public class ImageDispatcher : IDisposable
    {
        private ImageConfiguration imageConfiguration;
        private DataConfiguration dataConfiguration;

        public ImageDispatcher(ImageConfiguration imageConfiguration, DataConfiguration dataConfiguration)
        {
            this.imageConfiguration = imageConfiguration;
            this.dataConfiguration = dataConfiguration;
        }

        public void Dispose()
        {
            imageConfiguration = null;
            dataConfiguration = null;
        }
    }
}
