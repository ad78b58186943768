/*
 * Root preferences object; each property is one section with its own type. The constructor creates
 * all ten sections. XmlSerializer builds instances through this constructor, so sections missing
 * from the XML keep these defaults instead of being null. Sections without a LocalizedDisplayName
 * carry only a description.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Net;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [XmlType("ApplicationPreferences")]
    public class ApplicationPreferences : IPreferences
    {
        public ApplicationPreferences()
        {
            this.Startup = new StartupPreferences();
            this.Appearance = new AppearancePreferences();
            this.GPS = new GPSPreferences();
            this.Providers = new ProvidersPreferences();
            this.WCF = new WCFPreferences();
            this.Croquis = new CroquisPreferences();
            this.Network = new HttpWebRequestPreferences();
            this.Commands = new CommandsPreferences();
            this.Advanced = new AdvancedPreferences();
            this.ProjectPreferences = new ProjectPreferences();
        }

        [LocalizedDisplayName("Inicio")]
        [LocalizedDescription("Preferencias de inicio de la aplicación")]
        public StartupPreferences Startup { get; set; }

        [LocalizedDisplayName("Apariencia")]
        [LocalizedDescription("Preferencias de apariencia de la aplicación")]
        public AppearancePreferences Appearance { get; set; }

        [LocalizedDescription("Preferencias del GPS")]
        public GPSPreferences GPS { get; set; }

        [LocalizedDescription("Preferencias de los proveedores vectoriales")]
        public ProvidersPreferences Providers { get; set; }

        [LocalizedDescription("Preferencias del servicio WCF")]
        public WCFPreferences WCF { get; set; }

        [LocalizedDisplayName("Croquis")]
        [LocalizedDescription("Preferencias del proveedor vectorial Croquis")]
        public CroquisPreferences Croquis { get; set; }

        /// <summary>
        /// Neither written to nor read from XML, so after deserialization this is the
        /// ProjectPreferences the constructor created; Browsable(false) also hides it from the
        /// property grid.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public ProjectPreferences ProjectPreferences { get; set; }

        [LocalizedDisplayName("Red")]
        [LocalizedDescription("Preferencias de conexión a la red")]
        public HttpWebRequestPreferences Network { get; set; }

        [LocalizedDisplayName("Comandos")]
        [LocalizedDescription("Preferencias de comandos")]
        public CommandsPreferences Commands { get; set; }

        /// <summary>
        /// Serialized like the other sections but not shown in the property grid.
        /// </summary>
        [Browsable(false)]
        public AdvancedPreferences Advanced { get; set; }

        /// <summary>
        /// Runtime flag only: not serialized, not shown, and false on every new instance.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool ModeCroquis { get; set; }
    }
}
