/*
 * Startup options serialized under the Startup type. Both default to false through public
 * constants shared by the constructor and the DefaultValue attributes, so XmlSerializer omits
 * either while it is false.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [TypeConverter(typeof(PropertySorter))]
    [XmlType("Startup")]
    public class StartupPreferences
    {
        public const bool DefaultAskForProject = false;
        public const bool DefaultOpenAsReadOnly = false;

        public StartupPreferences()
        {
            this.AskForProject = StartupPreferences.DefaultAskForProject;
            this.OpenAsReadOnly = StartupPreferences.DefaultOpenAsReadOnly;
        }

        /// <summary>
        /// PropertyOrder ranks OpenAsReadOnly first and AskForProject second.
        /// </summary>
        [PropertyOrder(1)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [DefaultValue(StartupPreferences.DefaultOpenAsReadOnly)]
        [LocalizedDisplayName("Proyectos de sólo lectura")]
        [LocalizedDescription("Indica que los proyectos se abrirán como de sólo lectura.")]
        public bool OpenAsReadOnly { get; set; }

        [PropertyOrder(2)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        [DefaultValue(StartupPreferences.DefaultAskForProject)]
        [LocalizedDisplayName("Selección inicial de proyecto")]
        [LocalizedDescription("Indica si se pide un proyecto al iniciar ApoGes.")]
        public bool AskForProject { get; set; }

    }
}
