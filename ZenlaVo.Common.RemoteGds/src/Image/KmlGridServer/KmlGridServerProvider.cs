/*
 * Describes a raster provider named KmlGridServer to the host and registers its settings type with
 * the dependency container on construction. It reports no layers, is not tiled and does not take
 * part in interactive use. Every image, tile and extension request returns null. The open methods
 * report success, and the settings, async and cancel methods return without doing anything, so
 * callers get no raster data from this provider.
 */
using System;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Image.KmlGridServer
{
  public class KmlGridServerProvider:IRasterProvider
  {
    private readonly bool registeredSettings;

    /// <summary>
    /// Registers KmlGridServerProviderSettings as the singleton IProviderSettings under the key
    /// KmlGridServerProviderSettings. Any exception from the container is swallowed, so the
    /// provider is still built when registration fails, for example when the key is already taken.
    /// </summary>
    public KmlGridServerProvider(IDependencyContainer container)
    {
      if (!registeredSettings)
      {
        try
        {
          container.AddComponent(@"KmlGridServerProviderSettings",typeof(IProviderSettings), typeof(KmlGridServerProviderSettings), Lifestyle.Singleton);
          registeredSettings = true;
        }
        catch
        {
        }
      }
    }

    public Uri Url { get; set; }
    public int ID { get; set; }

    public string[] Layers
    {
      // Each call allocates a new empty array, so callers may change the result without touching
      // shared state.
      get { return new string[0]; }
    }

    public bool Open()
    {
      return true;
    }

    public void OpenAsync(object userData, OpenAsyncCallback callback)
    {
    }

    public void CancelRequest()
    {
    }

    public void UnloadProvider()
    {
    }

    public string Name
    {
      get { return "KmlGridServer"; }
    }

    public string DisplayName
    {
      get { return "KmlGridServer"; }
    }

    public bool Tiled
    {
      get { return false; }
    }

    /// <summary>
    /// Builds the info from the fixed Name and DisplayName values and sets InteractiveUsage to
    /// false.
    /// </summary>
    public RasterProviderInfo GetProviderInfo()
    {
      return new RasterProviderInfo()
               {
                 Name = Name,
                 DisplayName = DisplayName,
                 InteractiveUsage = false,
               };
    }

    public void StoreSettings(RasterProviderProperties providerProperties)
    {
    }

    public void LoadSettings(RasterProviderProperties providerProperties)
    {
    }

    public bool ConfigureOpen()
    {
      return true;
    }

    public void RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback)
    {
    }

    /// <summary>
    /// The synchronous overload returns null, not an empty array, so callers must check for null
    /// before reading results.
    /// </summary>
    public RasterData[] RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight)
    {
      return null;
    }

    public TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth,
                                  int viewHeight)
    {
      return null;
    }

    public RasterData RequestTile(TileData tileData, object userData)
    {
      return null;
    }

    public object RequestTile(TileData tileData, object userData, Action<RasterData> callback)
    {
      return null;
    }

    public DoubleBox GetExtension(string layerName, int srid)
    {
      return null;
    }

  }
}
