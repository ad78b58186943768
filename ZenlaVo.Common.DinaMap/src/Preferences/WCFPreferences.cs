/*
 * Send and receive timeouts serialized under the WCF type. The parameterless constructor leaves
 * both at 0, and with no DefaultValue attributes both are always written.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
	[TypeConverter(typeof(PropertySorter))]
	[XmlType("WCF")]
	public class WCFPreferences
	{
		public WCFPreferences()
		{
		}

        public WCFPreferences(WCFPreferences preferences)
        {
            // Copies both timeouts; a null argument throws NullReferenceException here.
            this.SendTimeout = preferences.SendTimeout;
            this.ReceiveTimeout = preferences.ReceiveTimeout;
        }

        [LocalizedDisplayName("Tiempo de espera para enviar")]
        [LocalizedDescription("Tiempo de espera en segundos para enviar.")]
        [PropertyOrder(1)]
        public Int32 SendTimeout { get; set; }

        [LocalizedDisplayName("Tiempo de espera para recibir")]
        [LocalizedDescription("Tiempo de espera en segundos para recibir.")]
        [PropertyOrder(2)]
        public Int32 ReceiveTimeout { get; set; }
	}
}
