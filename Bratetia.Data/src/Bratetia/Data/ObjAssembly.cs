/*
 * Loads an assembly from a file path and lists its types whose interface of a given name is a
 * given Type.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Bratetia.Data
{
	public class ObjAssembly
	{

		private Assembly _assembly;
		private string dllName;

		public ObjAssembly(string dll)
		{
			// Any load failure is swallowed and leaves Assembly null, and GetInheritesTypes then
			// returns an empty list.
			try
			{

				this.dllName = dll;
				this.Assembly = System.Reflection.Assembly.LoadFrom(dll);

			}catch{}
		}

		public System.Reflection.Assembly Assembly
		{
			get 
			{
				return _assembly;
			}
			set
			{
				_assembly = value;
			}
		}

		
		public ArrayList GetInheritesTypes(Type type,string interfaceName)
		{
			ArrayList theAssemblys = new ArrayList();
	
			if (this.Assembly == null)
			{
				return theAssemblys;
			}
	
			Type[] TypesAssembly = this.Assembly.GetTypes();
			foreach (Type objType in TypesAssembly)
			{
				// The interface name is matched ignoring case. A null type argument matches every
				// type lacking the interface, since GetInterface then returns null.
				if ((objType.GetInterface(interfaceName, true) == type))
				{
					theAssemblys.Add(objType);
				}
			}
		
			return theAssemblys;
		}
		
	}
}
