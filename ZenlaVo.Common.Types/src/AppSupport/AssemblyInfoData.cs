/*
 * Reads identity and descriptive metadata of one assembly through reflection. Name, FullName and
 * Version come from its AssemblyName, and the other properties come from assembly-level
 * attributes. Every attribute-backed property, and GetAssemblyValue, returns an empty string
 * rather than null when the attribute is missing. Nothing is cached, so each property read repeats
 * the reflection lookup.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace ZenlaVo.Common.Types.AppSupport
{
    public class AssemblyInfoData
    {
        #region Fields

        private readonly Assembly assembly;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Uses the assembly that defines the given type; a null type throws NullReferenceException
        /// here.
        /// </summary>
        public AssemblyInfoData(Type type)
        {
            this.assembly = type.Assembly;
        }

        public AssemblyInfoData(Assembly assembly)
        {
            this.assembly = assembly;
        }

        #endregion

        #region Public Properties

        public string CodeBase
        {
            // String.ToString(IFormatProvider) returns the same string, so the culture argument
            // changes nothing; the same holds in FullName and Name.
            get { return this.assembly.CodeBase.ToString(CultureInfo.CurrentUICulture); } 
        }

        public string Company
        {
            get
            {
                var att = this.GetAttribute<AssemblyCompanyAttribute>();

                return att != null ? att.Company : string.Empty;
            }
        }

        public string Copyright
        {
            get
            {
                var att = this.GetAttribute<AssemblyCopyrightAttribute>();

                return att != null ? att.Copyright : string.Empty;
            }
        }

        public string Description
        {
            get
            {
                var att = this.GetAttribute<AssemblyDescriptionAttribute>();

                return att != null ? att.Description : string.Empty;
            }
        }

        public string FullName
        {
            get { return this.assembly.GetName().FullName.ToString(CultureInfo.CurrentUICulture); }
        }

        public string Name
        {
            get { return this.assembly.GetName().Name.ToString(CultureInfo.CurrentUICulture); }
        }

        public string Product
        {
            get
            {
                var att = this.GetAttribute<AssemblyProductAttribute>();

                return att != null ? att.Product : string.Empty;
            }
        }

        public string Title
        {
            get
            {
                var att = this.GetAttribute<AssemblyTitleAttribute>();

                return att != null ? att.Title : string.Empty;
            }
        }

        public Version Version
        {
            get { return this.assembly.GetName().Version; }
        }

        public string Guid
        {
            get
            {
                var att = this.GetAttribute<System.Runtime.InteropServices.GuidAttribute>();

                return att != null ? att.Value : string.Empty;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Keys match case-insensitively, so GetAssemblyValue("appname") finds an
        /// InstallerAppNameAttribute. An unknown key or a null name gives an empty string, because
        /// string.Equals with a null argument is false.
        /// </summary>
        public string GetAssemblyValue(string name)
        {
            var att = this.GetAttribute(name);

            return att != null ? att.Value : string.Empty;
        }

        #endregion

        #region Methods

        private AssemblyKeyValueAttribute GetAttribute(string key)
        {
            // Asking GetCustomAttributes for the base type also returns the Installer subclasses.
            // When several attributes share a key, the first one returned wins, and an attribute
            // whose Key is null throws when Equals is called on it.
            return this.assembly.GetCustomAttributes(typeof(AssemblyKeyValueAttribute), false).Cast<AssemblyKeyValueAttribute>().FirstOrDefault(attribute => attribute.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
        }

        private T GetAttribute<T>() where T : Attribute
        {
            var attributes = this.assembly.GetCustomAttributes(typeof(T), false);

            // The cast cannot fail, because GetCustomAttributes already filtered by T; when
            // several attributes of T exist, only the first returned is used.
            return attributes.Length != 0 ? (T)attributes[0] : null;
        }

        #endregion
    }
}
