/*
 * GPS connection options, edited in a property grid and serialized under the GPS type. The
 * DEFAULT_ constants feed both the parameterless constructor and the DefaultValue attributes. As a
 * result, XmlSerializer omits a value equal to its constant and the grid shows it as unmodified.
 * Any property added here must also be copied in the copy constructor.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
	[TypeConverter(typeof(PropertySorter))]
	[XmlType("GPS")]
	public class GPSPreferences
	{
        public GPSPreferences()
        {
            this.EnableGPS = DEFAULT_ENABLEGPS;
            this.MaximumSerialPortToScan = DEFAULT_MAXIMUMSERIALPORTTOSCAN;
            this.Tolerance = DEFAULT_TOLERANCE;
            this.WayPointsRegTime = DEFAULT_WAYPOINTSREGTIME;
            this.CenterPercentage = DEFAULT_CENTERPERCENTAGE;
            // GPSSimulator has no DEFAULT_ constant or DefaultValue, so it is always written to
            // XML.
            this.GPSSimulator = false;
        }

        /// <summary>
        /// Copies all properties from the given preferences.
        /// </summary>
        public GPSPreferences(GPSPreferences preferences)
        {
            // Copies the six properties one by one; a null argument throws NullReferenceException
            // at the first read.
            this.EnableGPS = preferences.EnableGPS;
            this.MaximumSerialPortToScan = preferences.MaximumSerialPortToScan;
            this.Tolerance = preferences.Tolerance;
            this.WayPointsRegTime = preferences.WayPointsRegTime;
            this.CenterPercentage = preferences.CenterPercentage;
            this.GPSSimulator = preferences.GPSSimulator;
        }

		public const bool DEFAULT_ENABLEGPS = false;
		public const Int32 DEFAULT_MAXIMUMSERIALPORTTOSCAN = 20;
		public const Int32 DEFAULT_TOLERANCE = 0;
		public const Int32 DEFAULT_WAYPOINTSREGTIME = 0;
        public const Int32 DEFAULT_CENTERPERCENTAGE = 50;
	
		/// <summary>
		/// PropertyOrder ranks EnableGPS 1, MaximumSerialPortToScan 2, Tolerance 3,
		/// WayPointsRegTime 4 and CenterPercentage 5, which differs from the declaration order.
		/// </summary>
		[DefaultValue(DEFAULT_ENABLEGPS)]
		[LocalizedDescription("Habilitar la conexión con el dispositivo GPS.")]
		[LocalizedDisplayName("Habilitar GPS")]
		[PropertyOrder(1)]
		[TypeConverter(typeof(LocalizedBooleanConverter))]
		public bool EnableGPS { get; set; }

		[DefaultValue(DEFAULT_TOLERANCE)]
		[LocalizedDescription("Indica la distancia mínima en metros que debe existir entre 2 waypoints para que se consideren distintos.")]
		[LocalizedDisplayName("Tolerancia")]
		[PropertyOrder(3)]
		public Int32 Tolerance { get; set; }

		[DefaultValue(DEFAULT_WAYPOINTSREGTIME)]
		[LocalizedDescription("Indica el tiempo en segundos que debe esperar la consola GPS para registrar el siguiente punto obtenido.")]
		[LocalizedDisplayName("Tiempo de registro de waypoints")]
		[PropertyOrder(4)]
		public Int32 WayPointsRegTime { get; set; }

		[DefaultValue(DEFAULT_MAXIMUMSERIALPORTTOSCAN)]
		[LocalizedDescription("Indica el puerto serie máximo hasta el que se buscará un dispositivo GPS.")]
		[LocalizedDisplayName("Puerto serie máximo")]
		[PropertyOrder(2)]
		public Int32 MaximumSerialPortToScan { get; set; }

        [DefaultValue(DEFAULT_CENTERPERCENTAGE)]
        [LocalizedDescription("Indica el % de pantalla a partir del cual el icono del GPS se centrara automáticamente.")]
        [LocalizedDisplayName("Porcentaje de centrado")]
        [PropertyOrder(5)]
        public Int32 CenterPercentage { get; set; }

        /// <summary>
        /// Kept in XML but hidden from the grid, so it changes only through the file or code.
        /// </summary>
        [XmlElement("GPSSimulator")]
        [Browsable(false)]
        public bool GPSSimulator { get; set; }
	}
}
