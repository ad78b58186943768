/*
 * Adapts an IGPSManager to IPointProvider: each point the manager reports is raised again as
 * NewVectorPoint with this provider as sender. Activation and deactivation go straight to the
 * manager, and the provider is browsable only while the manager is enabled.
 */
using System;

using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.WinForms.GPS
{
    public class GPSPointProvider : IPointProvider
    {
        #region IVectorPointProvider Members

        public IGPSManager GpsManager { get; private set; }

        #endregion

        #region Constructors and Destructors

        public GPSPointProvider(IGPSManager gpsManager)
        {
            this.GpsManager = gpsManager;
            // Through this subscription the manager keeps a reference to the provider, and the
            // subscription is never removed.
            this.GpsManager.NewVectorPoint += GpsNewVectorPoint;
        }
        #endregion

        #region IPointProvider Members

        public event Action<IPointProvider, DoublePoint> NewVectorPoint = delegate { };
        /// <summary>
        /// Never raised in this class, so subscribers only receive map points.
        /// </summary>
        public event Action<IPointProvider, int, int> NewViewPoint = delegate { };

        public void ActivateProvider()
        {
            this.GpsManager.Activate();
        }

        public Boolean Browsable
        {
            get { return this.GpsManager.Enabled; }
        }

        public void DeactivateProvider()
        {
            this.GpsManager.Deactivate();
        }

        public String Descripcion
        {
            get { return "Introducción de puntos a partir de un GPS"; }
        }

        public String ProviderName
        {
            get { return "GPS"; }
        }
        #endregion

        #region Event handlers

        private void GpsNewVectorPoint(DoublePoint point)
        {
            NewVectorPoint(this, point);
        }
        #endregion
    }
}
