/*
 * Point provider contract with a name, a description, a Browsable flag, and calls to activate and
 * deactivate. Its two events pass the provider itself together with either a vector DoublePoint or
 * two int view coordinates.
 */
using System;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IPointProvider
    {
        #region Implementación del interfaz
        String ProviderName { get; }
        String Descripcion { get; }
        bool Browsable { get; }
        #endregion

        #region Eventos que dispara el interfaz
        event Action<IPointProvider, DoublePoint> NewVectorPoint;
        event Action<IPointProvider, int, int> NewViewPoint;
        #endregion

        void ActivateProvider();
        void DeactivateProvider();
    }

}
