/*
 * Turns geometry entities into a JSON array, pairing each entity's attribute values with attribute
 * names by position and adding its shape as WKT plus SRID. The byte overloads encode that text as
 * UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.PropertyObject;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.IO
{
	public class JsonGeometrySerializer
	{
		public static byte[] Write(IList<IGeometryEntity> geometries, LayerMetadata metadata)
		{
			// Missing attribute metadata yields null, not the empty array that empty input gives.
			if (metadata.AttributeInfos == null)
			{
				return null;
			}

			return Write(geometries, metadata.AttributeInfos, metadata.LayerName);
		}

		public static string WriteAsSTring2(IList<IGeometryEntity> geometries, IEnumerable<IPropertyDataInfo> attributes, string objectName)
		{
			if (geometries == null || attributes == null)
			{
				return "";
			}

			var defType = typeof(PropertyObjectBase);
			var objType = DynamicDataBuilder.Instance.BuildDataObjectType(attributes, objectName, defType);
			var lstData = new List<PropertyObjectBase>();
			foreach (var geom in geometries)
			{
				// One instance of the generated type per geometry; value i is set on the property
				// named by the i-th attribute info.
				var item = (PropertyObjectBase)Activator.CreateInstance(objType);
				lstData.Add(item);
				int index = 0;
				foreach (var pinfo in attributes)
				{
					string name = pinfo.Name;
					object val = geom.Attributes[index++];
					item.SetProperty(name, val);
				}
			}

			return JsonConvert.SerializeObject(lstData);
		}

		public static string WriteAsSTring(IList<IGeometryEntity> geometries, IEnumerable<IPropertyDataInfo> attributes, string objectName)
		{
			if (geometries == null || geometries.Count == 0 || attributes == null)
			{
				return "";
			}

			var lstData = new List<object>();
			foreach (var geom in geometries)
			{
				// On a count mismatch GetProperties returns null, so the entry holds only wkt and
				// srid, or is empty when there is no shape.
				var obj = GetProperties(geom.Attributes, attributes) ?? new Dictionary<string, object>();
				if (geom.Shape != null)
				{
					obj.Add("wkt", geom.Shape.ToWKT());
					obj.Add("srid", geom.Shape.SRID);
				}
				lstData.Add(obj);
			}

			return JsonConvert.SerializeObject(lstData);
		}

		private static IDictionary<string, object> GetProperties(object[] attributes, IEnumerable<IPropertyDataInfo> propertyDataInfos)
		{
			// Names [id, name] with values [7, "a"] give {id: 7, name: "a"}; a repeated name makes
			// Dictionary.Add throw.
			if (attributes == null || propertyDataInfos == null
				|| attributes.Length != propertyDataInfos.Count())
			{
				return null;
			}

			var obj = new Dictionary<string, object>();
			int index = 0;
			foreach (var pinfo in propertyDataInfos)
			{
                obj.Add(pinfo.Name, attributes[index]);

				++index;
			}
			return obj;
		}

		public static byte[] Write(IList<IGeometryEntity> geometries, IEnumerable<IPropertyDataInfo> attributes, string objectName)
		{
			// Null or empty input gives an empty string, hence a zero-length array.
			var text = WriteAsSTring(geometries, attributes, objectName);
			return Encoding.UTF8.GetBytes(text);
		}
	}
}
