using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers
{
    /// <summary>
    /// Requests pass an extension together with viewWidth and viewHeight, which sets the pixel
    /// size; for example, 1000 units over 500 pixels gives 2 units per pixel.
    /// </summary>
    public interface IRasterProvider : IProvider
    {
        string Name { get; }
        string DisplayName { get; } //Nombre a mostrar cuando aparece como opción a seleccionar en un control de listado de locales
        bool Tiled { get; } //Indica si el provider esta basado en tiles
        RasterProviderInfo GetProviderInfo();
        /// <summary>
        /// Uses the same properties type as LoadSettings, so stored settings can be loaded back.
        /// </summary>
        void StoreSettings(RasterProviderProperties providerProperties);
        void LoadSettings(RasterProviderProperties providerProperties);
        bool ConfigureOpen();
        //Carga una imagen. Cuando termina llama al callback. userData es un objeto con datos que se requieren para la carga que son especificos segun el provider
        void RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight, Action<RasterData> callback); //userData permite por ejemplo saber a que capa corresponden las imagenes devueltas
        //Solo funciona con Providers que no son Tiled. Los Tiled Provider devolveran array de tiles vacio
        RasterData[] RequestImage(string layerName, object userData, DoubleBox extension, int srid, int viewWidth, int viewHeight);
        //Devuelve un array de tiles con las urls de cada tile requeridos para cubrir la extensión. Proporciona las url solo de los tiles requeridos que no se encuentren ya en cache
        TileData[] GetUrlTiles(string layerName, DoubleBox extension, int srid, int viewWidth, int viewHeight);
        //Solicita un único tile cuyos datos se proporcionan en tileData
        RasterData RequestTile(TileData tileData, object userData);
        /// <summary>
        /// Returns an object right away, while the tile itself arrives later through the callback.
        /// </summary>
        object RequestTile(TileData tileData, object userData, Action<RasterData> callback);
        /// <summary>
        /// Takes an srid so the caller receives the extent in its own reference system.
        /// </summary>
        DoubleBox GetExtension(string layerName, int srid);
    }
}
