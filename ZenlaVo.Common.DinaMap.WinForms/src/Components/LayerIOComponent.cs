/*
 * Supplies save-file prompts for exporting a layer, and each pairs a message with an extension
 * filter and returns whatever Util.GetSaveFile returns. The message fields are static and not
 * readonly, and the static constructor passes this class to Helpers.TranslateMessages before any
 * member is used.
 */
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.WinForms.Components
{
    public class LayerIOComponent : ILayerIO
    {
        static LayerIOComponent()
        {
            Helpers.TranslateMessages<LayerIOComponent>();
        }


        private static string MSG_SavingLayerAs = "Salvando capa como ...";
        private static string MSG_SavingLayerOnCroquisFile = "Salvando capa en archivo Croquis";
        private static string MSG_SavingLayerOnShapeFile = "Salvando capa en archivo Shape";
        private static string MSG_SavingLayerOnKMLFile = "Salvando capa en archivo KML";

        public string GetSaveAsFileName()
        {
            return Util.GetSaveFile(MSG_SavingLayerAs, "*.*");
        }

        public string GetShapeFileName()
        {
            return Util.GetSaveFile(MSG_SavingLayerOnShapeFile, "*.shp");
        }

        public string GetKMLFileName()
        {
            return Util.GetSaveFile(MSG_SavingLayerOnKMLFile, "*.kml");
        }

        public string GetCroquisFileName()
        {
            return Util.GetSaveFile(MSG_SavingLayerOnCroquisFile, "*.xml");
        }

        public string GetCroquisWKTFileName()
        {
            // Shares the Croquis message with GetCroquisFileName but filters on the double
            // extension *.wkt.xml.
            return Util.GetSaveFile(MSG_SavingLayerOnCroquisFile, "*.wkt.xml");
        }
    }
}
