/*
 * Holds a value key made of a layer id, an object id and a date, for use in hash-based
 * collections.
 */
using System;

namespace Bratetia.Data
{
	/// <summary>
	/// Summary description for Clave.
	/// </summary>
	public class Clave
	{
		private long ID_CAPA;
		private long OID;
		private DateTime FECHA;
		public Clave(long capa,long oid, DateTime fecha)
		{
			ID_CAPA = capa;
			OID = oid;
			FECHA = fecha;
		}

		#region object implementation

		/// <summary>
		/// Hashes only OID, so keys that are equal under Equals always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return OID.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			if(obj==null)
				return false;
			if(((Clave)obj).ID_CAPA==ID_CAPA && ((Clave)obj).OID==OID && ((Clave)obj).FECHA==FECHA)
				return true;
			return false;
		}


		#endregion
	}
}
