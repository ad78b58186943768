/*
 * Per-project settings shown in a property grid and serialized under the ProjectPreferences type.
 * The two string settings go through setters that trim their input, so stored values carry no
 * surrounding spaces. Their empty-string defaults come from public constants also used by
 * DefaultValue, so XmlSerializer omits an empty value. The dates, Path and ReadOnly are read-only
 * only in the grid; code and deserialization still set them.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.Preferences
{
    [TypeConverter(typeof(PropertySorter))]
    [XmlType("ProjectPreferences")]
    public class ProjectPreferences
    {
        /// <summary>
        /// Shared by the field initializer, the constructor and the DefaultValue attribute so the
        /// three agree.
        /// </summary>
        public const String DefaultSelectedPrintingTemplate = "";
        private string _selectedPrintingTemplate = DefaultSelectedPrintingTemplate;
        public const String DefaultSelectedVectorLayer = "";
        private string _selectedVectorLayer = DefaultSelectedVectorLayer;

        public ProjectPreferences()
        {
            this._selectedPrintingTemplate = DefaultSelectedPrintingTemplate;
            this._selectedVectorLayer = DefaultSelectedVectorLayer;
        }

        [DefaultValue(false)]
        [LocalizedDisplayName("Generar Shapefile")]
        [LocalizedDescription("Valor booleano que establece si se genera un Shapefile equivalente al Croquis cuando éste se salva. Por defecto no se genera.")]
        [PropertyOrder(1)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool GenerateShapefile { get; set; }

        [DefaultValue(DefaultSelectedVectorLayer)]
        [LocalizedDisplayName("Capa seleccionada")]
        [LocalizedDescription("Capa vectorial seleccionada por defecto al abrir el proyecto.")]
        [PropertyOrder(2)]
        public String SelectedVectorLayer
        {
            get { return this._selectedVectorLayer; }
            // Trims on every assignment; for example, "  Roads " is stored as "Roads". Assigning
            // null throws NullReferenceException from Trim.
            set { this._selectedVectorLayer = value.Trim(); }
        }

        [DefaultValue(DefaultSelectedPrintingTemplate)]
        [LocalizedDisplayName("Plantilla de impresión")]
        [LocalizedDescription("Ruta de la plantilla de impresión usada por defecto.")]
        [PropertyOrder(3)]
        public String SelectedPrintingTemplate
        {
            get { return this._selectedPrintingTemplate; }
            // Same trimming as SelectedVectorLayer, applied to the template path.
            set { this._selectedPrintingTemplate = value.Trim(); }
        }

        /// <summary>
        /// Neither date has a DefaultValue, so both are always serialized; a date never set holds
        /// DateTime.MinValue.
        /// </summary>
        [LocalizedDisplayName("Fecha de creación")]
        [LocalizedDescription("Fecha de creación del proyecto.")]
        [PropertyOrder(10)]
        [ReadOnly(true)]
        public DateTime CreationDate { get; set; }

        [LocalizedDisplayName("Fecha de modificación")]
        [LocalizedDescription("Fecha de la última modificación del proyecto.")]
        [PropertyOrder(11)]
        [ReadOnly(true)]
        public DateTime ModificationDate { get; set; }

        [LocalizedDisplayName("Ruta de acceso")]
        [LocalizedDescription("Ruta de acceso del archivo .dmprj")]
        [PropertyOrder(12)]
        [DefaultValue("")]
        [ReadOnly(true)]
        public string Path { get; set; }

        [LocalizedDisplayName("Sólo lectura")]
        [LocalizedDescription("Indica si la configuración del proyecto se ha abierto como de sólo lectura.")]
        [PropertyOrder(13)]
        [DefaultValue(false)]
        [ReadOnly(true)]
        [TypeConverter(typeof(LocalizedBooleanConverter))]
        public bool ReadOnly { get; set; }

    }
}
