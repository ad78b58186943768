namespace Bratetia.Data
{
	#region CLASS DECLARATION
	/// <summary>
	/// Clase para guardar dos cadenas de caracteres y poder utilizarlas como una sola variable
	/// </summary>
	public class ArrayString2
	{
		#region FIELDS
		public string string1 = "";
		public string string2 = "";
		#endregion

		#region PUBLIC METHODS
		public ArrayString2()
		{ }

		public ArrayString2(string string1, string string2)
		{
			this.string1 = string1;
			this.string2 = string2;
		}

		/// <summary>
		/// Equal pairs always concatenate to the same string, so equal objects hash the same.
		/// Different pairs such as "a","bc" and "ab","c" may also collide.
		/// </summary>
		public override int GetHashCode()
		{
			return (this.string1 + this.string2).GetHashCode();
		}

		/// <summary>
		/// Casting anything other than an ArrayString2 throws; a null argument also throws, since
		/// its fields are read.
		/// </summary>
		public override bool Equals(object as2)
		{
			if (this.string1 == ((ArrayString2) as2).string1)
				if (this.string2 == ((ArrayString2) as2).string2)
					return true;
			return false;
		}
		#endregion PUBLIC METHODS
	}
	#endregion CLASS DECLARATION
}
