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
		/// Anything other than an ArrayString2, including a null argument, compares as not equal.
		/// </summary>
		public override bool Equals(object as2)
		{
			ArrayString2 other = as2 as ArrayString2;
			if (other == null)
				return false;
			if (this.string1 == other.string1)
				if (this.string2 == other.string2)
					return true;
			return false;
		}
		#endregion PUBLIC METHODS
	}
	#endregion CLASS DECLARATION
}
