/*
 * Builds C# class source from definitions and compiles it in memory at run time. PropertyDef
 * renders one property as a backing field plus get and set accessors, and PropertyDefCollection
 * keeps an ordered typed list of them. RunTimeCompiler passes a ClassDef's source text and
 * referenced assemblies to the CodeDom C# compiler, then either looks the compiled type up by the
 * ClassDef's name or creates an instance of it.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using Microsoft.CSharp;

namespace Bratetia
{
	public class PropertyDef
	{
		private string propertyName = "";
		private string propertyType = "";
		private string defaultValue = "";
        
		public PropertyDef()
		{
		}

		public PropertyDef(string propertyName, string propertyType, string defaultValue)
		{
			this.propertyName = propertyName;
			this.propertyType = propertyType;
			this.defaultValue = defaultValue;
		}
        
		public string PropertyName
		{
			get { return propertyName; }
			set { propertyName = value; }
		}

		public string PropertyType
		{
			get { return propertyType; }
			set { propertyType = value; }
		}

		public string DefaultValue
		{
			get { return defaultValue; }
			set { defaultValue = value; }
		}

		/// <summary>
		/// Emits a private field named with a leading underscore and a public property that wraps
		/// it; for name Count, type int and default 0 the text starts "private int _Count = 0;".
		/// Type and default are inserted verbatim, so both must already be valid C# text.
		/// </summary>
		public string AsString()
		{
			string internalName = "_" + propertyName;

			string str = "";
			str += "private " + propertyType + " " + internalName;
			str += " = " + defaultValue + ";\n";
			
			str += "public " + propertyType + " " + propertyName + "\n";
			str += "{\n";
			str += "\t get { return " + internalName + "; }\n";
			str += "\t set { " + internalName + " = value; }\n";
			str += "}\n";

			return str;
		}
	}

	[Serializable()]
	public class PropertyDefCollection : CollectionBase
	{
		public PropertyDefCollection()
		{
		}

		/// <summary>
		/// Copies references only, so the same PropertyDef instances end up in both collections.
		/// </summary>
		public PropertyDefCollection(PropertyDefCollection value)
		{
			this.AddRange(value);
		}

		public PropertyDefCollection(PropertyDef[] value)
		{
			this.AddRange(value);
		}
    
		public PropertyDef this[int index]
		{
			get { return ((PropertyDef)(List[index])); }
			set { List[index] = value; }
		}
  
		public int Add(PropertyDef value)
		{
			return List.Add(value);
		}
        
		public void AddRange(PropertyDef[] value)
		{
			for (int i = 0; i < value.Length; i++) {
				this.Add(value[i]);
			}
		}
                        
		public void AddRange(PropertyDefCollection value)
		{
			for (int i = 0; i < value.Count; i++) {
				this.Add(value[i]);
			}
		}

		public bool Contains(PropertyDef value)
		{
			return List.Contains(value);
		}
                        
		public void CopyTo(PropertyDef[] array, int index)
		{
			List.CopyTo(array, index);
		}

		public int IndexOf(PropertyDef value)
		{
			return List.IndexOf(value);
		}
        
		public void Insert(int index, PropertyDef value)
		{
			List.Insert(index, value);
		}
        
		public void Remove(PropertyDef value)
		{
			List.Remove(value);
		}
	}

	public class RunTimeCompiler
	{
		public static Type GetType(ClassDef classDef)
		{
			CSharpCodeProvider provider = new CSharpCodeProvider();

			ICodeCompiler compiler = provider.CreateCompiler();

			CompilerParameters compilerParameters = new CompilerParameters();
			compilerParameters.GenerateInMemory = true;
			compilerParameters.GenerateExecutable = false;

			foreach (string assemblyName in classDef.ReferencedAssemblies) {
				compilerParameters.ReferencedAssemblies.Add(assemblyName);
			}

			string src = classDef.AsString();

			CompilerResults compilerResults = compiler.CompileAssemblyFromSource(compilerParameters, src);
			
			// Assembly.GetType returns null when no type has exactly this name, so Name must
			// include any namespace the generated source declares.
			return compilerResults.CompiledAssembly.GetType(classDef.Name);
		}

		public static object GetObject(ClassDef classDef)
		{
			Type type = GetType(classDef);

			// The compiled type needs a public parameterless constructor.
			return Activator.CreateInstance(type);
		}
	}
}
