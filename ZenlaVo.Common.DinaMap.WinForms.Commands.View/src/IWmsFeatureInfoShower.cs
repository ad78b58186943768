using System.Collections.Generic;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
    /// <summary>
    /// Mostrador de WMS.GetFeatureInfo
    /// </summary>
    public interface IWmsFeatureInfoShower
    {
    /// <summary>
    /// Abre el browser para mostrar el GetFeatureInfo
    /// </summary>
    /// <param name="layerNames">Lista de nombres de las capas.</param>
    /// <param name="featureInfo">Información de la capa seleccionada.</param>
     void ShowFeatureInfo(List<string> layerNames, IWmsFeatureInfo featureInfo);
    }
}
