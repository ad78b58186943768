/*
 * Tracks whether an object has changed by keeping a serialized byte snapshot from AcceptChanges
 * and comparing it byte by byte with a fresh serialization. The snapshot can also be read back as
 * a copy of the original object. CheckSaveChanges and CheckCancelChanges ask the user only when
 * the object differs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Bratetia.Globalization;

namespace Bratetia
{
	public class DocState
	{
		byte[]	orgObjectAsBytes;

		public DocState(object o)
		{
			AcceptChanges(o);
		}

		public static byte[] ObjectAsBytes(object o)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				Utils.WriteObject(o, ms);
				// GetBuffer returns the stream's underlying array, whose length can exceed the
				// bytes written; the snapshot and IsDirty use that array as is.
				return ms.GetBuffer();
			}
		}

		public static object ObjectFromBytes(byte[] buf)
		{
			using (MemoryStream ms = new MemoryStream(buf))
			{
				return Utils.ReadObject(ms);
			}
		}

		public void AcceptChanges(object o)
		{
			orgObjectAsBytes = ObjectAsBytes(o);
		}

		public bool IsDirty(object o)
		{
			byte[] buf = DocState.ObjectAsBytes(o);
			return ! DocState.Equals(buf, this.orgObjectAsBytes);
		}

		public object GetOriginalObjet()
		{
			using (MemoryStream ms = new MemoryStream(orgObjectAsBytes))
			{
				return Utils.ReadObject(ms);
			}
		}

		public DialogResult CheckSaveChanges(object o)
		{
			if (IsDirty(o))
			{
				// Yes, No or Cancel comes from the prompt; OK means there was nothing to save.
				return Utils.YesNoCancelMsg(Translator.T("¿ Salvar cambios ?"));
			}
			else
				return DialogResult.OK;
		}

		public bool CheckCancelChanges(object o)
		{
			// Short-circuits: an unchanged object returns true without showing the prompt.
			return  ! IsDirty(o) || Utils.YesNoMsg(Translator.T("¿ Realmente desea cancelar los cambios ?"));
		}

		static bool Equals (byte[] ba1, byte[] ba2)
		{
			// Two nulls count as equal; then lengths are compared before any byte.
			if (ba1 == null && ba2 == null) return true;
			else if (ba1 == null || ba2 == null) return false;
			else if (ba1.Length != ba2.Length) return false;
			else 
				for (int i=0; i < ba1.Length; i++)
					if (ba1[i] != ba2[i]) return false;

			return true;
		}
	}
}
