/*
 * Turns a preferences object into TreeNode objects by reflecting over its public properties,
 * starting at level 0 on the object's runtime type. Each qualifying property becomes a node. The
 * node's label and tooltip come from the property's attributes, and its Tag holds the property
 * value, an editing wrapper named in TypePairs, or null. Recursion goes into a value until the
 * level limit is reached or the value's type has a wrapper. The framework is kept so that wrappers
 * needing it can receive its crypto service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.DinaMap.Interfaces;

namespace ZenlaVo.Common.DinaMap.WinForms.Options {
    /// <summary>
    /// Analiza una clase que implemente <seealso cref="IPreferences"/> y devuelve un conjunto
    /// de nodos para poblar un <seealso cref="TreeView"/>.
    /// </summary> 
    public class PreferencesParser {
        /// <summary>
        /// Only properties whose declared type has a namespace starting with this prefix, compared
        /// ignoring case, become nodes.
        /// </summary>
        private const string ZENLAVO_NAMESPACE = "ZenlaVo.";
        /// <summary>
        /// GetSubNodes passes at levels 0, 1 and 2 and fails at 3, so at most three tiers of nodes
        /// are built under the root object.
        /// </summary>
        private const int MAX_LEVEL_TO_EXPAND = 3;

        /// <summary>
        /// Keys are matched against a value's exact runtime type; a mapped value becomes a leaf
        /// node whose Tag is a new instance of the paired wrapper.
        /// </summary>
        private static readonly Dictionary<Type, Type> TypePairs = new Dictionary<Type, Type>() 
        {
            //Se usan para la configuración y utilización de los colores de dibujo, selección,...
            {typeof(SelectionPreferences), typeof(DrawingToolSettingsUI)},
            {typeof(DrawingToolPreferences), typeof(DrawingToolSettingsUI)},
            //Se usa para la configuración y utilización de los datos del proxy
            {typeof(WebProxyPreferences), typeof(WebProxyPreferencesUI)}
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="framework">Marco de trabajo.</param>
        public PreferencesParser(IFramework framework) {
            Framework = framework;
        }

        private IFramework Framework { get; set; }

        /// <summary>
        /// Devuelve los nodos a insertar en el componente <seealso cref="TreeView"/>.
        /// </summary>
        /// <param name="preferences">Preferencias.</param>
        public TreeNode[] GetTreeNodes(IPreferences preferences) {
            return GetTreeNodes(preferences.GetType(), preferences, 0);
        }

        /// <summary>
        /// Reads each qualifying property of the declared type from the given object and builds its
        /// node at the same level; returns an empty array at the level limit or for a mapped value.
        /// </summary>
        private TreeNode[] GetTreeNodes(Type type, object value, int level) {
            if (GetSubNodes(value, level))
                return Array.ConvertAll(GetPropertiesForTree(type), property => {
                    var propertyValue = property.GetValue(value, null);
                    return GetTreeNode(property, propertyValue, level);
                });
            return new TreeNode[0];
        }

        private static PropertyInfo[] GetPropertiesForTree(Type type) {
            return Array.FindAll(type.GetProperties(), IsTreeNode);
        }

        /// <summary>
        /// A property qualifies when its type is in the prefixed namespace, is not an enum, and is
        /// browsable or a TypePairs key, so a mapped type marked Browsable(false) still appears.
        /// </summary>
        private static bool IsTreeNode(PropertyInfo property) {
            var type = property.PropertyType;
            return type.Namespace.StartsWith(ZENLAVO_NAMESPACE, StringComparison.InvariantCultureIgnoreCase) && !
                   type.IsEnum && (IsBrowsable(property) || TypePairs.ContainsKey(type));
        }

        private static bool IsBrowsable(PropertyInfo property) {
            var type = typeof(BrowsableAttribute);
            var customAttributes = property.GetCustomAttributes(type, false);
            if (customAttributes.Length == 0)
                return BrowsableAttribute.Default.Browsable;
            return ((BrowsableAttribute)customAttributes[0]).Browsable;
        }

        private TreeNode GetTreeNode(PropertyInfo property, object propertyValue, int level) {
            var text = GetTreeNodeLabel(property);
            var toolTip = GetToolTipText(property);
            var tag = GetTag(propertyValue);
            var result = new TreeNode {
                Tag = tag,
                Text = text,
                ToolTipText = toolTip
            };
            // Trace: a property read at level 2 passes this check and calls GetTreeNodes with
            // level 3, which then returns no nodes.
            if (GetSubNodes(propertyValue, level)) {
                var subNodes = GetTreeNodes(property.PropertyType, propertyValue, level + 1);
                result.Nodes.AddRange(subNodes);
            }
            return result;
        }

        /// <summary>
        /// A mapped type gets a wrapper. A type with at least one simple property gets the value
        /// itself. A type whose properties are all classes other than string gets null, leaving a
        /// grouping node.
        /// </summary>
        private object GetTag(object propertyValue) {
            Type editPropertyType;
            var propertyType = propertyValue.GetType();
            if (!TypePairs.TryGetValue(propertyType, out editPropertyType))
                return HasProperties(propertyType) ? propertyValue : null;
            return GetInstance(propertyValue, editPropertyType);
        }

        /// <summary>
        /// True when any public property's type is not a class (value types, enums, interfaces) or
        /// is string.
        /// </summary>
        private static bool HasProperties(Type propertyType) {
            return Array.Exists(propertyType.GetProperties(), property => !
                property.PropertyType.IsClass || property.PropertyType == typeof(string));
        }

        /// <summary>
        /// The wrapper needs a public constructor taking these arguments in this order. For
        /// example, WebProxyPreferencesUI has a CryptoService property and gets (value, service),
        /// while DrawingToolSettingsUI gets only the value.
        /// </summary>
        private object GetInstance(object propertyValue, Type type) {
            var parameters = new List<object>(2) { propertyValue };
            if (GetUsesCrypto(type))
                parameters.Add(Framework.CryptoService);
            return Activator.CreateInstance(type, parameters.ToArray());
        }

        private static bool GetUsesCrypto(Type type) {
            // Type.FilterName compares the member name case-sensitively.
            var properties = type.FindMembers(MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance, Type.FilterName, "CryptoService");
            return properties.Length != 0;
        }

        private static bool GetSubNodes(object value, int level) {
            var valueType = value.GetType();
            var isMappedType = TypePairs.ContainsKey(valueType);
            return level < MAX_LEVEL_TO_EXPAND && !isMappedType;
        }

        private static string GetTreeNodeLabel(PropertyInfo property) {
            var type = typeof(DisplayNameAttribute);
            var customAttributes = property.GetCustomAttributes(type, false);
            if (customAttributes.Length == 0)
                return property.Name;
            return ((DisplayNameAttribute)customAttributes[0]).DisplayName;
        }

        private static string GetToolTipText(PropertyInfo property) {
            var type = typeof(DescriptionAttribute);
            var customAttributes = property.GetCustomAttributes(type, false);
            // Without a DescriptionAttribute the tooltip is built from the property name.
            if (customAttributes.Length == 0)
                return string.Format("Preferencias de {0}", property.Name);
            return ((DescriptionAttribute)customAttributes[0]).Description;
        }
    }
}
