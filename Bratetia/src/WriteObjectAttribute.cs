using System;

namespace Bratetia
{
	/// <summary>
	/// Declaración de pesistencia de propiedades
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class WriteObjectAttribute : Attribute
	{
		/// <summary>
		/// Defaults to true, but the only constructor always overwrites it, so the attribute must
		/// be given an explicit value.
		/// </summary>
		bool write=true;
		public WriteObjectAttribute(bool write)
		{
			this.write=write;
		}

		public bool Write 
		{
			get { return write; }
			set { write=value; }
		}
	}
}
