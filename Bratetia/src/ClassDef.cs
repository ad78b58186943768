using System.Collections.Specialized;
using System.Xml.Schema;
using Microsoft.CSharp;
using System.CodeDom.Compiler ;

namespace Bratetia
{
	/// <summary>
	/// Describes a class by name, properties and assemblies to reference, and renders it as C#
	/// source text.
	/// </summary>
	public class ClassDef
	{
		// nombre de la clase
		string					name = "";
		public string			Name
		{
			get	{return name;}
			set	{name = value;}
		}

		// lista de los nombres de los assemblies a utilizar para la compilacion
		StringCollection		referencedAssemblies = new StringCollection();
		public StringCollection	ReferencedAssemblies	
		{
			get	{return referencedAssemblies;}
			set	{referencedAssemblies = value;}
		}

		// lista de propiedades de la clase 
		PropertyDefCollection properties = new PropertyDefCollection();
		public PropertyDefCollection Properties
		{
			get	{return properties;}
			set	{properties = value;}
		}

		/// <summary>
		/// No access modifier or namespace is emitted, and ReferencedAssemblies is not part of the
		/// text; with no properties the result is an empty class body.
		/// </summary>
		public string AsString()
		{
			string source="";
			source += "class " + Name + "\n";
			source += "{\n";
			foreach(PropertyDef prop in properties)
			{
				source += prop.AsString();
			}
			source += " }\n";
			return source;
		}
	}
}
