using System;
using System.Xml.Serialization;
using ZenlaVo.Common.Types.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Metadatos de una capa.
    /// </summary>
    public class LayerMetadata
    {
        // ReSharper disable once InconsistentNaming
        public static string MSG_AttributeDoesNotExist = "No existe el atributo '{0}' en '{1}'";
        // ReSharper disable once InconsistentNaming
        public static string MSG_ErrorAccesingIndex = "Error accediendo a {0}.{1} con indice {2} (Count {3})";
        #region Translations
        private string layerName;

        /// <summary>
        /// Replaces the MSG_ static strings with translated text once, before first use.
        /// </summary>
        static LayerMetadata()
        {
            Helpers.TranslateMessages<LayerMetadata>();
        }
        #endregion

        #region Características de la capa

        /// <summary>
        /// Nombre interno de la capa. No debe modificarse
        /// </summary>
        [XmlElement("LayerName")]
        public string InternalName { get; set; }


        /// <summary>
        /// Nombre de capa
        /// </summary>
        [XmlElement("Alias")]
        public string LayerName
        {
            get
            {
                // An empty alias falls back to InternalName, so LayerName is null only when both
                // are empty.
                if (string.IsNullOrEmpty(layerName))
                    return InternalName;
                return layerName;
            }
            set
            {
                if (layerName == value)
                    return;
                layerName = value;
                // The index holds "LayerName.Attribute" keys, so it must be rebuilt whenever the
                // name changes. InternalName has no such rebuild, so a change to it reaches the
                // index only through the fallback.
                CreateIndex();
            }
        }
        /// <summary>
        /// Topologia
        /// </summary>
        /// 
        public GeometryType EntityType{get;set;}

        /// <summary>
        /// Indica si la capa es de solo lectura
        /// </summary>
        public bool ReadOnly { get; set; }
        #endregion

        [XmlElement("SupportTemporality")]
        public bool SupportsTemporality { get; set; }
        [XmlIgnore]
        public IDictionary<string, string> TemporalityColumns { get; set; }

        [XmlIgnore]
        public int SRID
        {
            get
            {
                // SRID is the first entry of SRIDList; with an empty list it reads as 0 and a
                // write appends.
                if (SRIDList.Count <= 0)
                    return default(int);
                return SRIDList[0];
            }
            set
            {
                if (SRIDList.Count > 0)
                {
                    SRIDList[0] = value;
                    return;
                }
                SRIDList.Add(value);
            }
        }
        /// <summary>
        /// Sistema de coordenadas que tendra el mapa (por ejemplo SRID) 
        /// </summary>
        [XmlElement("SRID")]
        public List<int> SRIDList{ get; set; }

        /// <summary>
        /// Ambito mínimo por defecto
        /// </summary>
        [DefaultValue(0)]
        public double DefaultMinRange { get; set; }


        /// <summary>
        /// Ambito máximo por defecto
        /// </summary>
        [DefaultValue(0)]
        public double DefaultMaxRange { get; set; }


        #region Geometric Properties

        /// <summary>
        /// Indica si se permite el solape entre entidades dentro de la misma capa.
        /// </summary>
        public bool CanOverlap { get; set; }


        /// <summary>
        /// Indica si se permite la unión de entidades (en topologias tipo cadena).
        /// </summary>	
        public bool ShareEdges { get; set; }

        /// <summary>
        /// Indica si se permite conectar terminales de entidades lineales.
        /// </summary>	
        public bool CanConnect { get; set; }
        /// <summary>
        /// Indica que al calcular la distancia a una entidad, lo hará en base al vertice más cercano       
        /// </summary>
        public bool IsOrientate { get; set; }
        #endregion

        /// <summary>
        /// Indica si la capa en abrir no es necesario se active
        /// </summary>
        [XmlIgnore]
        [DefaultValue(true)]
        public bool OpenAsAGuideLayer { get; set; }

        /// <summary>
        ///Indica que parametros a pasar por defencto en el ImportarXSD
        /// (si estan a True se supone seran de la forma SERV_MED_T_PROVEEDORES)
        /// </summary>
        [XmlIgnore]
        [DefaultValue(false)]
        public bool GeneralNameXsd { get; set; } 

        /// <summary>
        /// Indica si la capa se refresca automáticamente y al ccada cuanto tiempo.
        /// (si esta a <si se pone este valor se supone las capas que necesitan refrescarse son de SAP)
        /// </summary>
        [DefaultValue(0)]
        public int RefreshInSeconds { get; set; } 
        /// <summary>
        /// Indica si la capa tiene que preguntar al usuario para cargar datos "OnDemand"
        /// (si esta a false se supone las capas que piden datos son las de SAP)
        /// </summary>
        public bool UserDataRequest { get; set; } 
        


        [DefaultValue(true)]
        public bool CopyOnDivide { get; set; }

        public bool Browsable { get; set; }

        #region Attributes

        /// <summary>
        /// Informacion de los atributos que posee la capa.
        /// </summary>
        [XmlArray("Attributes")]
        public AttributeInfo[] AttributeInfos
        {
            get { return attributeInfos; }
            set
            {
                attributeInfos = value;
                // Every assignment rebuilds the name index; modifying array items in place does
                // not, so names would go stale.
                CreateIndex();
            }
        }
        #endregion
        [DefaultValue(false)]
        [XmlIgnore]
        public bool CanConfigureLayer { get; set; }

        [XmlIgnore]
        public bool CanSave { get; set; }

        [XmlIgnore]
        public bool CanSaveAs { get; set; }

        [XmlIgnore]
        public bool CanExportToShape { get; set; }
        [XmlIgnore]
        public bool CanExportToKML { get; set; }
        [XmlIgnore]
        public bool CanExportToCroquis { get; set; }
        [XmlIgnore]
        public DateTime? Date { get; set; }
        #region Creation
        /// <summary>
        /// Constructor para serialización
        /// </summary>
        public LayerMetadata()
        {
            EntityType = GeometryType.None;
            Browsable = true;
            CanSave = true;
            CanSaveAs = true;
            CopyOnDivide = true;
            // Assigning through the property builds the index, so lookups work on a fresh
            // instance.
            AttributeInfos = new AttributeInfo[0];
            SRIDList = new List<int>();
        }


        #region Equals and Hash Code
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so subclasses never compare equal to this class.
            if (obj.GetType() != typeof(LayerMetadata)) return false;
            return Equals((LayerMetadata)obj);
        }
        public bool Equals(LayerMetadata obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return Equals(LayerName, obj.LayerName) &&
                Equals(EntityType, obj.EntityType) &&
                SRID == obj.SRID &&
                ReadOnly == obj.ReadOnly &&
                CanOverlap == obj.CanOverlap &&
                ShareEdges == obj.ShareEdges &&
                RefreshInSeconds == obj.RefreshInSeconds &&
                CopyOnDivide == obj.CopyOnDivide &&
                AttributeInfosEquals(obj.AttributeInfos);
        }
        public bool AttributeInfosEquals(AttributeInfo[] obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Also true when both are null; when only this side is null, the Length access throws.
            if (ReferenceEquals(AttributeInfos, obj)) return true;
            if (AttributeInfos.Length != obj.Length) return false;
            for (int i = 0; i < AttributeInfos.Length; i++)
            {
                if (!(Equals(AttributeInfos[i], obj[i])))
                    return false;
            }
            return true;
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the attribute count rather than the array reference, so equal metadata
                // held in different array instances hashes alike.
                return (((AttributeInfos != null ? AttributeInfos.Length : 0) * 397) ^ (LayerName != null ? LayerName.GetHashCode() : 0)) * 397 ^ EntityType.GetHashCode();
            }
        }
        #endregion
        #endregion

        #region Name
        
        public override string ToString()
        {
            return LayerName;
        }
        #endregion

        #region Attribute functions

        public void AddAtributeInfo(AttributeInfo info)
        {
            // A new array is built so that the setter runs and the index is rebuilt.
            var list = new List<AttributeInfo>(AttributeInfos) { info };
            AttributeInfos = list.ToArray();
        }
        public void DeleteAtributeInfo(AttributeInfo info)
        {
            var list = new List<AttributeInfo>(AttributeInfos);
            if (list.Remove(info))
                AttributeInfos = list.ToArray();
        }
        public void ClearAllAttributes()
        {
            AttributeInfos = new AttributeInfo[0];
        }
        #region Index search support
        private AttributeInfo[] attributeInfos;
        private Dictionary<string, int> orderedList;
        private Dictionary<string, int> orderedList2;

        private void CreateIndex()
        {
            // Lookups ignore case under the current culture; with duplicate names the later index
            // wins.
            orderedList = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
            orderedList2 = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
            for (int i = 0; i < attributeInfos.Length; i++)
            {
                orderedList[attributeInfos[i].Name] = i;
                // Second index allows qualified names such as "Layer.Attr" to resolve to the same
                // column.
                orderedList2[LayerName + "." + attributeInfos[i].Name] = i;
            }
        }
        #endregion

        /// <summary>
        /// Devuelve el indice asociado al atributo dentro de <see cref="AttributeInfos" />.
        /// Si no existe retorna -1.
        /// </summary>
        /// <param name="attributeName">Nombre de atributo</param>
        /// <returns>Indice o -1 si no existe.</returns>
        public int IndexOfAttribute(string attributeName)
        {
            int index;
            // Plain name is tried first, then the layer-qualified name. A null name throws from
            // the dictionary.
            if (orderedList.TryGetValue(attributeName, out index) || orderedList2.TryGetValue(attributeName, out index))
                return index;
            return -1;
        }
        /// <summary>
        /// Retorna el indice para el nombre de atributo.
        /// </summary>
        /// <param name="attributeName">Nombre de atributo</param>
        /// <returns>
        /// Indice del atributo dentro de <see cref="AttributeInfos" />.
        /// Excepción si el atributo no existe.
        /// </returns>
        /// <seealso cref="ExistAttribute(string)"/>
        public int GetColIndex(string attributeName)
        {
            int ind = IndexOfAttribute(attributeName);
            if (ind == -1)
                throw new Exception(string.Format(MSG_AttributeDoesNotExist, attributeName, LayerName));
            return ind;
        }
        /// <summary>
        /// Comprueba la existencia del atributo con nombre <paramref name="attributeName" />
        /// </summary>
        /// <param name="attributeName">Nombre de atributo</param>
        /// <returns>
        /// True si este atributo existe en <see cref="AttributeInfos" />
        /// </returns>
        public bool ExistAttribute(string attributeName)
        {
            return IndexOfAttribute(attributeName) >= 0;
        }
        /// <summary>
        /// Retorna <see cref="AttributeInfo" /> para el atributo con nombre <paramref name="attributeName" />
        /// </summary>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        /// <remarks>
        /// Si existe <paramref name="attributeName" /> retorna <see cref="AttributeInfo" /> asociado,
        /// sino Excepción.
        /// </remarks>
        public AttributeInfo GetAttributeInfo(string attributeName)
        {
            return attributeInfos[GetColIndex(attributeName)];
        }
        /// <summary>
        /// Retorna <see cref="AttributeInfo" /> para el atributo con nombre <paramref name="attributeName" />
        /// </summary>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        /// <remarks>
        /// Si existe <paramref name="attributeName" /> retorna <see cref="AttributeInfo" /> asociado,
        /// sino null.
        /// </remarks>
        public AttributeInfo TryGetAttributeInfo(string attributeName)
        {
            int index = IndexOfAttribute(attributeName);
            return index == -1 ? null : attributeInfos[index];
        }
        /// <summary>
        /// Retorna el valor del atributo con nombre <paramref name="attributeName" />
        /// </summary>
        /// <param name="entity">Entidad</param>
        /// <param name="attributeName">Nombre de atributo</param>
        /// <returns>
        /// El valor del atributo o Exceión si <paramref name="attributeName" /> no existe
        /// debido a que <see cref="AttributeInfos" /> es incorrecto o los atributos de la entidad
        /// se han modificado.
        /// </returns>
        public object GetValue(IGeometryEntity entity, string attributeName)
        {
            return GetValue(entity.Attributes, attributeName);
        }

        /// <summary>
        /// Retorna el valor del atributo con nombre <paramref name="attributeName" />
        /// </summary>
        /// <param name="values">Valores</param>
        /// <param name="attributeName">Nombre de atributo</param>
        /// <returns>
        /// El valor del atributo o Exceión si <paramref name="attributeName" /> no existe
        /// debido a que <see cref="AttributeInfos" /> es incorrecto o los atributos de la entidad
        /// se han modificado.
        /// </returns>
        public object GetValue(IList<object> values, string attributeName)
        {
            var colIndex = GetColIndex(attributeName);
            try
            {
                // The column index comes from the metadata, so a values list shorter than the
                // attributes causes the rethrown error with the count.
                return values[colIndex];
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(MSG_ErrorAccesingIndex, LayerName, attributeName, colIndex, values.Count), ex);
            }
        }
        /// <summary>
        /// Actualiza el atributo <paramref name="attributeName" /> con valor <paramref name="value" /> 
        /// en <paramref name="entity" />.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="attributeName"></param>
        /// <param name="value"></param>
        public void SetValue(IGeometryEntity entity, string attributeName, object value)
        {
            SetValue(entity.Attributes, attributeName, value);
        }

        /// <summary>
        /// Sustituye el atributo <paramref name="attributeName" /> con valor <paramref name="value" /> 
        /// en el array <paramref name="values" />.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="attributeName"></param>
        /// <param name="value"></param>
        public void SetValue(IList<object> values, string attributeName, object value)
        {
            var colIndex = GetColIndex(attributeName);
            // No range wrap here; an index error reaches the caller unwrapped.
            values[colIndex] = value;
        }
        #endregion
    }
}
