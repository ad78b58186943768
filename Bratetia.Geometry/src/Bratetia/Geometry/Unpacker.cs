using System;
using System.Data;

namespace Bratetia.Geometry
{
	public class Unpacker
	{
		public const int PACK_VERSION = 0x00;

		public Unpacker()
		{
		}

		/// <summary>
		/// Builds a geometry from a row: from the blob when the table has a _PACKED column,
		/// otherwise a point from LOC_X and LOC_Y. In both cases FID and BOF_PK are read into the
		/// result.
		/// </summary>
		public static IGeometry UnPack(DataRow r)
		{
            IGeometry pr = null;
            // Si tiene el campo _PACKED es que el registro es una BD vectorial.
            // Sino se usa el sistema antiguo de guardar las coordenadas en los campos Loc_X y Loc_Y
			if (r.Table.Columns.Contains("_PACKED"))
            {
				byte[] pack = (byte[]) r["_PACKED"];
				int indice = 0;
				
				// Cogemos el número de versión en el primer int
				int version = Utils.DecodeInt(pack, ref indice);
				// Cogemos el tipo en el segundo int
				int tipo = Utils.DecodeInt(pack, ref indice);

				// Only type codes 3 and 2 are decoded here. The version is read only to move the
				// index past it.
				switch(tipo)
                {
                    // Polígono
                    case 3:
                        pr = GArea.UnPack(pack);
                        break;
					// Polilínea
					case 2:
						pr = GLine.UnPack(pack);
						break;
				}
            }
            else
            {
                pr = new GPoint(
                    System.Convert.ToDouble(r["LOC_X"]),
                    System.Convert.ToDouble(r["LOC_Y"]));
            }
			pr.Row = r;
			pr.Oid = System.Convert.ToInt64(r["FID"]);
			pr.PK = System.Convert.ToInt64(r["BOF_PK"]);

			return pr;
		}
	}
}
