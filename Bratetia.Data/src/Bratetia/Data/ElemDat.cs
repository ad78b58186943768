/*
 * Encodes and decodes the records of a paged data file: a 7-byte header (data size, table number,
 * operation byte, mask size), a null bitmask, then the field values packed in field order. addDesc
 * sets up the field layout. It either loads descriptions from related DataRows or copies them from
 * another instance, orders them by dc_order and picks out the date, key, province and municipality
 * fields. compose, composeRow and composebaja fill bufele for writing, procRegDat or procRegMod
 * store it, and addKeys adds hash-index entries. read followed by getRow or validSelect brings a
 * stored record back into val. All of these share bufele, maskNull, each field's posBuff and len,
 * and Ranges, so an encode or decode must finish before those values are used.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;

namespace Bratetia.Data
{
	/// <summary>
	/// Resumen para ElemDat.
	/// 
	/// Una estructura de Datos con la que se identifica un registro dentro de un fichero.
	/// </summary>
	public class ElemDat
	{
///<summary> Array de ValuesDat-Estructura valores- que se pueden utilizar para localizar un registro en un fichero aplicado un filtro</summary>
		public ValuesDat[] select;

			/// <summary>
			/// Position passed to read minus HeadBlock.SizeMark(); posFileBuff keeps the exact
			/// position given to read.
			/// </summary>
			public ulong posFile;
			/// <summary>
			/// Record position as passed to read; delete writes its operation byte at this position
			/// plus 5.
			/// </summary>
			public ulong posFileBuff;
			public byte forDelete;
			public StreamPag spFile;
			public string tableName;
			public string entityName;
			internal CacheUnit CacheEntry;
			/// <summary>
			/// Set to 1 by read and back to 0 by getRow, so a 1 means the raw bytes are loaded but
			/// not yet decoded into val.
			/// </summary>
			public byte needRead;
			internal bool NeedsReload;
			/// <summary>
			/// Null bitmap with one bit per field, indexed by tabCampos.orden and filled most
			/// significant bit first. Its 32 bytes give 256 bits; the size formula in compose
			/// reserves two bits per field, so 128 fields fill it.
			/// </summary>
			public byte[] maskNull = new byte[32];

		public short add;

		public short nTabGen;

		public short use;
		/// <summary>
		/// Stays 0 when no field has tipoDyn 11 to 14, 21 or 22. addDesc sets 2 for 11 to 14 and 1
		/// for 21 or 22, and the last such field decides. procRegDat sends records with a nonzero
		/// value to the range store instead of the plain block.
		/// </summary>
		public byte isGraf;
///<summary>
/// Tamaño del ElemDat almacenado.
///</summary>
		public int sizeEle;
///<summary> Número de tabla. sizeEle (4 bytes), nTable (1byte), operacion (1byte), sizeMaskNull y maskNull
/// se graban al principio del buffEle</summary>
		public byte nTable;
		/// <summary>
		/// Cached result of CheckColumnsMatch: once true, later calls skip the name comparison
		/// entirely, even for a different column set.
		/// </summary>
		internal bool ColumnsMatched;
		/// <summary>
		/// Fields found by name in AssignSpecialFields; each stays null when the description has no
		/// such column, and the code compares against them by reference.
		/// </summary>
		public tabCampos initialDate;
		public tabCampos endDate;
		public tabCampos PrimaryKeyField;
		public tabCampos FieldProvincia;
		public tabCampos FieldMunicipio;
		public tabCampos FieldVersion;
		/// <summary>
		/// Ticks of the initial and end date fields of the last record decoded by getRow, both
		/// reset to 0 first; IsValidAtDate reads them.
		/// </summary>
		public long initialDateTicks;
		public long endDateTicks;
		/// <summary>
		/// Province number of the last decoded record, set by getRow only when ManCache.dateProv is
		/// not null.
		/// </summary>
		public short nProv;
		/// <summary>
		/// Province values whose rows compose drops; each entry is unboxed as short when compared.
		/// </summary>
		public System.Collections.ArrayList provs = new ArrayList();

		/// <summary>
		/// Set to false by compose when the row's province is in provs; callers must check it,
		/// since that row's buffer is left half written and without a header.
		/// </summary>
		public bool graba;
		/// <summary>
		/// Positions in OrderedFields of the fields with tipoDyn 50 and 51, or -1 when there is
		/// none; genSelect builds its WHERE clause from them.
		/// </summary>
		public short selec1;
		public short selec2;
		internal int PendingCount;
		internal System.Collections.Hashtable KeyLookup;
		internal short BlockIndex;
		public int nIndirect;
		/// <summary>
		/// Length of the buffers this instance currently holds; resize compares against it with a
		/// 2048-byte margin.
		/// </summary>
		internal int BufferCapacity;
		/// <summary>
		/// Fields sorted by dc_order. Position i here is also tabCampos.orden, the null-mask bit,
		/// and the index into val and into the value arrays passed to compose.
		/// </summary>
		public tabCampos[] OrderedFields;
		/// <summary>
		/// Decoded values of the current record in OrderedFields order, with DBNull for null
		/// fields; addDesc sizes it.
		/// </summary>
		public object[] val;
		/// <summary>
		/// Coordinate bounds gathered from int fields through UpdateRange while encoding and
		/// decoding; procRegDat uses them for range indexing.
		/// </summary>
		public Rangee Ranges = new Rangee();
		/// <summary>
		/// Field descriptions keyed by name. In addDesc the names are upper-cased, and a duplicate
		/// name throws because SortedList rejects repeated keys.
		/// </summary>
		public System.Collections.SortedList FieldsByName = new System.Collections.SortedList(16);
		/// <summary>
		/// Lists of fIndex built by addDesc. groupIndex drives addKeys, and each list position
		/// becomes the index number passed to the hash.
		/// </summary>
		public System.Collections.ArrayList groupIndex = new System.Collections.ArrayList(4);
		public System.Collections.ArrayList groupSelec = new System.Collections.ArrayList(4);

		/// <summary>
		/// Small typed arrays reused so values can be copied into bufele with Buffer.BlockCopy,
		/// which counts bytes. The int and size cases copy 4 bytes from a long element, which are
		/// its low-order bytes on little-endian platforms and match BitConverter.ToInt32 when read
		/// back.
		/// </summary>
		private int[] intScratch = new int[4];

		private short[] shortScratch = new short[2];
		private long[] longScratch = new long[2];
		private ulong[] ulongScratch = new ulong[2];
		private double[] doubleScratch = new double[2];
		private float[] floatScratch = new float[2];
///<summary> Byte que indica la operación a realizar sobre el registro.</summary>
		public byte operacion;
		public long nReadGen;
///<summary> Tamaño total de los datos grabados desde que se seleccionó el fichero.</summary>
		public long sizeDats;
		public int nele;
		public byte tipoLonReg;
///<summary> Tamaño en bytes de la máscara de valores NULL de la estructura de datos.</summary>
		public byte sizeMaskNull;

		/// <summary>
		/// Record buffer. After compose it holds header, mask and field data from offset 0. After
		/// read it holds only field data from offset 0, which is the layout getRow expects. It may
		/// be shared with other instances through CacheGlob.
		/// </summary>
		public byte[] bufele;
		public byte[] bufele1;

		public Util utConver;

		/// <summary>
		/// 0 after read, 1 once getRow has decoded the record.
		/// </summary>
		public short formatReg;
///<summary> Constructor de la clase ElemDat</summary>
///<param name = "len1">Bytes estimados para el Buffer de la Estructura de datos ElemDat.</param>
		public ElemDat (int len1, CacheGlob cg) 
		{
			// Buffers are never smaller than 2,048,000 bytes; len1 only matters above that.
			int len = len1<2048000?2048000:len1;

			// With a CacheGlob, the first instance allocates the buffers and stores them there,
			// and every later instance built with the same CacheGlob uses those same arrays. Their
			// contents are therefore shared and overwritten by whichever instance composes or
			// reads last. Without a CacheGlob the instance gets its own buffers.
			if (cg != null && cg.bufele == null)
			{
				this.bufele = cg.bufele = new byte[len];
				this.bufele1 = cg.bufele1 = new byte[len];
				this.BufferCapacity = len;
			}
			else
			{
				if (cg != null)
				{
					this.bufele = cg.bufele;
					this.bufele1 = cg.bufele1;
					this.BufferCapacity = cg.bufele.Length;
				}
				else
				{
					this.bufele = new byte[len];
					this.bufele1 = new byte[len];
					this.BufferCapacity = len;
				}
			}
	    	utConver = new Util();
		}

		/// <summary>
		/// Returns true as soon as any field has tipoDyn 21; returns false for an empty field list.
		/// </summary>
		internal bool HasDynamicField ()
		{
			tabCampos tfo;
			foreach (System.Collections.DictionaryEntry de in this.FieldsByName)
			{
				tfo = (tabCampos)de.Value;
				if (tfo.tipoDyn == 21)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks up each ordered field by case-insensitive name among the columns and stores that
		/// column's index in FieldFlags; compose with tipo -2 uses it to pick values. With
		/// duplicate names the last matching column wins. Returns false at the first field that has
		/// no column, and also false when there are no fields.
		/// </summary>
		internal bool MatchesColumns (DataColumnCollection cols)
		{
			tabCampos tfo;
			bool enco = false;
			for (short i = 0 ; i < this.FieldsByName.Count; i ++)
			{
				enco = false;
				tfo = this.OrderedFields[i];
				for (int j = 0 ; j < cols.Count; j ++)
				{
					if (tfo.name.ToUpper () == cols[j].ColumnName.ToUpper ())
					{
						// The column index passes through short.Parse, so it must fit in a short.
						tfo.FieldFlags = short.Parse (j.ToString ());
						enco = true;
					}
				}
				if (!enco)
				{
					return false;
				}
			}
			return enco;
		}

		/// <summary>
		/// Unlike MatchesColumns, requires the same names at the same positions, compared
		/// case-insensitively. Extra trailing columns are allowed, but fewer columns than fields
		/// makes the indexer throw.
		/// </summary>
		internal bool CheckColumnsMatch (DataColumnCollection cols)
		{
			if (this.ColumnsMatched)
			{
				return true;
			}
			tabCampos tfo;
			for (short i = 0 ; i < this.OrderedFields.Length; i ++)
			{
				tfo = this.OrderedFields[i];
				if (tfo.name.ToUpper() != cols[i].ColumnName.ToUpper ())
				{
					return false;
				}
			}
			this.ColumnsMatched = true;
			return true;
		}
		///<summary>Tamaño de la Cabecera de un Registro.</summary>
		public static int SizeCab()
		{
			// Matches the header bytes written at offsets 0 to 6 by compose.
			return 7;
		}
		
		///<summary>Tamaño de un Registro grabado. El tamaño de la cabecera (7bytes) + el tamaño de los independientes + el tamaño de la máscara de nulos</summary>
		public int sizeReg ()
		{
			// Example: 3 fields need a 1-byte mask (((2*3)-1)/8+1 = 1), so with 10 data bytes the
			// stored record is 7 + 10 + 1 = 18 bytes.
			return SizeCab() + this.sizeEle + this.sizeMaskNull;
		}
		///<summary>Redimensiona el Buffer en caso de necesidad de almacenar más información que quepa aún a costa de reservar una nueva área de memoria mayor.</summary>
		///<param name = "len"></param>
		public void resize (int len)
		{
			// Grows only when len plus a 2048-byte margin exceeds the capacity. bufele keeps its
			// old bytes, but bufele1 is replaced by an empty array, and the new arrays are no
			// longer the ones held by CacheGlob.
			if (len + 2048 > this.BufferCapacity)
			{
				this.BufferCapacity = len + 2048;
				byte[] newBuf = new byte[this.BufferCapacity];
				Buffer.BlockCopy(this.bufele, 0, newBuf, 0, this.bufele.Length);
				this.bufele = newBuf;
				this.bufele1 = new byte[this.BufferCapacity];
			}

		}
		private void ClearNullMask()
		{
			// Clears all 32 bytes, not only the first sizeMaskNull, so no bit from a previous
			// record survives.
			for (short i = 0 ; i < this.maskNull.Length; i ++)
			{
				this.maskNull[i] = 0;
			}
		}
		private void SetFieldNull(short i)
		{
			// Field i sets bit 7 - i % 8 of byte i / 8; for example, field 9 sets 0x40 in byte 1.
			this.maskNull[i / 8] |= (byte)(1 << (7 - i % 8));
		}
		public bool isFieldNull(short i)
		{
			// Same bit layout as SetFieldNull; i >> 3 equals i / 8 for the non-negative field
			// positions used here.
			if ((this.maskNull[i >> 3] & (byte)(1 << (7 - i % 8))) == 0)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Reads one stored record in three steps: the 7-byte header into bufele, the null mask
		/// into maskNull, then the field data into bufele from offset 0, overwriting the header.
		/// Returns 1 when the header or data read reports a failure and 0 otherwise; getRow decodes
		/// the values later.
		/// </summary>
		public int read(StreamPag sp, ulong pos)
		{
			this.formatReg = 0;
			this.spFile = sp;
			//Marca fichero
			this.posFile = pos - HeadBlock.SizeMark();
			this.posFileBuff = pos;
			if (sp.readD (pos, this.bufele, SizeCab(), null) != 0)
			{
				return 1;
			}
			// Header layout as written by compose: bytes 0 to 3 hold the data size, byte 4 the
			// table number, byte 5 the operation and byte 6 the mask size.
			this.sizeEle = BitConverter.ToInt32(this.bufele, 0);
			this.nTable = this.bufele[4];
			this.operacion = this.bufele[5];
			this.sizeMaskNull = this.bufele[6];
			// Grows bufele, with 40 spare bytes, when the data would not fit; bufele1 and
			// BufferCapacity are left as they were.
			if (this.sizeEle + 40 > this.bufele.Length)
			{
				byte[] newBuf = new byte[this.sizeEle + 40];
				Buffer.BlockCopy(this.bufele, 0, newBuf, 0, this.bufele.Length);
				this.bufele = newBuf;
			}
			int b = sp.readD (pos + (ulong)SizeCab(), this.maskNull, (int)this.sizeMaskNull, null);
			if (sp.readD (pos + (ulong)SizeCab() + this.sizeMaskNull , this.bufele, this.sizeEle, null) != 0)
			{
				return 1;
			}
			// Trims the stream's buffer to the data length before it is rewound.
			sp.Buffer.SetLength(this.sizeEle);
			//Volvemos al principio del registro para que puedan irse tomando los datos drectamente a partir de la máscara de NULLS
			sp.Buffer.Seek(0, SeekOrigin.Begin);
			this.needRead = 1;
			return 0;
		}

		/// <summary>
		/// Marks the stored record by writing 1 over its operation byte at header offset 5. The
		/// bytes stay in place, and validSelect skips records whose operation is 1.
		/// </summary>
		public int delete()
		{
			byte[] bomarca = new byte[1];
			bomarca[0] = 1;
			int bW = spFile.writeD (posFileBuff + 5, bomarca, 1);
			return 0;
		}

		/// <summary>
		/// Returns four strings: [0] a SELECT of every ordered field prefixed by the alias cab, [1]
		/// the entity name, [2] a SELECT of cab.oidc, and [3] a RowId clause naming CA_CHILD_ plus
		/// the entity. Both queries filter cab.oidEsq against a placeholder built from lastOper;
		/// for example, 3 gives ":3".
		/// </summary>
		public string[] getSelChanges (int lastOper)
		{
			string[] fWhere = new string[4];
			string si = " WHERE ";
			string no = " ";
			fWhere[0] = "SELECT ";
			foreach(tabCampos tC in this.OrderedFields)
			{
				fWhere[0] += no;
				fWhere[0] += "cab."+tC.name;
				no = ", ";
			}
			fWhere[0] += " FROM "+ this.tableName +" cab";
			fWhere[2] = "SELECT cab.oidc";
			fWhere[0] += si + "cab.oidEsq = :" + lastOper + " ";
			fWhere[2] += si + "cab.oidEsq = :" + lastOper + " ";
			fWhere[1] = this.entityName;
			fWhere[3] = "RowId CA_CHILD_"+this.entityName;
			return fWhere;
		}

		/// <summary>
		/// Función utilizada al principio de la Selección para determinar si el registro cumple con lo requerido.
		/// </summary>
		public bool validSelect (DateTime dateV)
		{
			// Operations 1 and 7 are rejected before decoding; 1 is the value delete writes.
			if (this.operacion == 1 || this.operacion == 7)
			{
				return false;
			}
			// getRow must run before the date check and the filters, because it fills the date
			// ticks, nProv, and each field's posBuff and len.
			int len = this.getRow();
			if (!IsValidAtDate(dateV))
			{
				return false;
			}
			if (this.select == null || this.select.Length == 0)
			{
				return true;
			}
			// Every filter must match. A missing filter, a null field, or bytes that differ in
			// length or content reject the record. The comparison reads the raw bytes in bufele at
			// the positions getRow just recorded.
			for (short i = 0 ; i < this.select.Length; i ++)
			{
				if (this.select[i] == null)
				{
					return false;
				}
				if (this.isFieldNull(this.select[i].Column.orden))
				{
					return false;
				}
				if (this.select[i].Column.len != this.select[i].bytesDat.Length || !this.utConver.equal (this.bufele, this.select[i].Column.posBuff, this.select[i].bytesDat, 0, this.select[i].Column.len) )
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Función utilizada para decaracterizar el registro. En 'bufele' se almacenan los buffers de todos los campos y en val los valores de los campos.
		/// </summary>
		public int getRow()
		{
			byte[] btTemp;
			string vstring = "";
			int size;
			int soMask = 0;
			int p;

			// p runs over bufele from offset 0, where read left the first field. Each field
			// advances it by its encoded size, and null fields take no bytes.
			p = soMask;
			this.initialDateTicks = this.endDateTicks = 0;
			this.nProv = 0;
			this.needRead = 0;
			Ranges.Reset();
			tabCampos tC;
			
			// Operation 5 records, as written by composebaja, hold only a key at offset 0. Every
			// value becomes DBNull except the primary key field, which is read as a 4-byte int
			// when its tipoMem is 1 and as an 8-byte long otherwise.
			if (this.operacion == 5)
			{
				for (short j = 0 ; j < FieldsByName.Count; j ++)
				{
					tC = OrderedFields[j];
					val[j] = System.DBNull.Value;
					if ((tC == this.PrimaryKeyField && tC == this.PrimaryKeyField))
					{
						if (tC.tipoMem == 1)
						{
							this.val[j] = BitConverter.ToInt32(this.bufele, 0);
						}
						else
						{
							this.val[j] = BitConverter.ToInt64(this.bufele, 0);
						}
					}
				}
				return 0;
			}
			// Even with extractOnly 3, where val is not filled, each case sets posBuff and len, so
			// later byte comparisons and putHash can still find the field.
			for (short j = 0 ; j < FieldsByName.Count; j ++)
			{
				tC = OrderedFields[j];

				size = 0;
				if (isFieldNull(j))
				{
					val[j] = DBNull.Value;
				}
				else
				{
					const int cteString0a1 = 10;
					const int cteString = 0;
					const int cteInt = 1;
					const int cteTime = 4;
					const int cteDouble = 6;
					const int cteFloat = 16;
					const int cteByteString = 20;
					const int cteShort = 7;
					const int cteUlong = 3;
					const int cteByte = 5;
					const int cteByte0a1 = 9;

					switch (tC.tipoMem)
					{
						// Single-byte string: a 0 byte decodes to an empty string, and any other
						// byte to a one-character string.
						case cteString0a1:
							btTemp = new byte[1]; btTemp[0] = bufele[p];
							if (tC.extractOnly != 3)
							{
								if (btTemp[0] == 0)
								{
									val[j] = vstring;
								}
								else
								{
									val[j] = utConver.bytToStr(btTemp, 0, 1);
								}
							}
							size = 1;
							tC.len = 1;
							tC.posBuff = p;
							break;
						// Length-prefixed string: one length byte, then the characters. For
						// example, 03 41 42 43 takes 4 bytes, with posBuff past the length byte
						// and len 3.
						case cteString:
							if (tC.extractOnly != 3)
							{
								val[j] = utConver.bytToStr (bufele, p + 1, bufele[p]);
							}
							size = bufele[p] + 1;
							tC.len = bufele[p];
							tC.posBuff = p + 1;
							break;
						case cteDouble:
							if (tC.extractOnly != 3)
							{
								val[j] = BitConverter.ToDouble(bufele, p);
							}
							size = 8;
							tC.len = 8;
							tC.posBuff = p;
							break;
						case cteFloat:
							if (tC.extractOnly != 3)
							{
								val[j] = BitConverter.ToSingle(bufele, p);
							}
							size = 4;
							tC.len = 4;
							tC.posBuff = p;
							break;
						case cteShort:
							if (tC.extractOnly != 3)
							{
								val[j] = BitConverter.ToInt16(bufele, p);
							}
							size = 2;
							tC.len = 2;
							tC.posBuff = p;
							break;
						case cteByte:
						case cteByte0a1:
							if (tC.extractOnly != 3)
							{
								val[j] = bufele[p];
							}
							size = 1; tC.len = 1;
							tC.posBuff = p;
							break;
						// Int values also feed UpdateRange, so a record's coordinates reach Ranges
						// only when they are decoded.
						case cteInt:
							int so = p;
							if (tC.extractOnly != 3)
							{
								val[j] = BitConverter.ToInt32(bufele, so);
								this.UpdateRange (tC.tipoDyn, this.Ranges, System.Convert.ToInt32 (this.val[j]));
							}
							size = 4;
							tC.len = 4;
							tC.posBuff = so;
							break;
						case cteUlong:
							if (tC.extractOnly != 3)
							{
								val[j] = BitConverter.ToUInt64(bufele, p);
							}
							size = 8;
							tC.len = 8;
							tC.posBuff = p;
							break;
						// Stored as DateTime ticks; the date fields also update the tick values
						// that IsValidAtDate checks.
						case cteTime:
							long lo;
							DateTime dtTemp;
							lo = BitConverter.ToInt64(bufele, p);
							dtTemp = new DateTime(lo);
							if (tC.extractOnly != 3)
							{
								val[j] = dtTemp;
							}
							if (tC == initialDate)
							{
								initialDateTicks = lo;
							}
							else if (tC == endDate)
							{
								endDateTicks = lo;
							}
							size = 8;
							tC.len = 8;
							tC.posBuff = p;
							break;
						case cteByteString:
							// Byte strings carry a 4-byte length prefix. When the length is 0,
							// val[j] is an empty array.
							this.longScratch[0] = BitConverter.ToUInt32(bufele, p);
							if (tC.extractOnly != 3)
							{
								if (this.longScratch[0] > 0)
								{
									btTemp = new byte[this.longScratch[0]];
									Buffer.BlockCopy(this.bufele, p + 4, btTemp, 0, (int)this.longScratch[0]);
									this.val[j] = btTemp;
								}
								else
								{
									this.val[j] = new byte[0];
								}
							}
							// Length prefix plus content: 3 content bytes occupy 7 bytes, and
							// posBuff points past the prefix.
							size = 4 + (int)this.longScratch[0];
							tC.len = (int)this.longScratch[0];
							tC.posBuff = p + 4;
							break;
						default:
							break;
					}
				}
				p += size;

				// nProv comes from the province field only when a per-province date table exists;
				// IsValidAtDate uses it to choose the validity date.
				if (tC == this.FieldProvincia && this.val[j] != null && this.val[j] != System.DBNull.Value && ManCache.dateProv != null)
				{
					this.nProv = System.Convert.ToInt16 (this.val[j]);
				}
			}
			this.formatReg = 1;
			return 0;
		}

		/// <summary>
		/// Chooses the key form. A string of only digits with at most 18 characters is keyed as a
		/// number, since 18 digits always fit in a long. Anything else is keyed as text, and an
		/// empty string gives key 0. For example, "0042" keys as 42, while "42A" keys as text.
		/// </summary>
		internal	void SetKeyFromString (string ns, fIndex tfi, tabCampos tC, uint maxhat)
		{
			bool so = true;
			for (short i = 0 ; so && i < ns.Length; i ++)
			{
				if (ns[i] >= '0' && ns[i] <= '9')
				{
					continue;
				}
				so = false;
			}
			if (so && ns.Length > 18)
			{
				so = false;
			}
			if (!so)
			{
				tC.keyGet(ns, maxhat);
			}
			else
			{
				if (ns != "")
				{
					tC.keyGet(Convert.ToInt64(ns), maxhat);
				}
				else
				{
					tC.keyGet(0, maxhat);
				}
			}
		}
		/// <summary>
		///  Función utilizada para incluir los índices
		/// </summary>
		public void addKeysOne (ManHash mh, ulong pUdat, fIndex finde, byte ninde, byte ntab, short typeIndex)
		{
			// tipo and vConta keep their starting values, so the loop concatenates the vString of
			// every index field in order and leaves tr as the last one; fields "12" and "AB" give
			// "12AB".
			short tipo = 0;
			short vConta = 1;
			string ns = "";
			uint distPorDispersion = 0;
			tabCampos tr = null;
			tabCampos tC;
			foreach (tabCampos tC1 in finde.fields)
			{
				tC = tC1;
				if (tipo == 0 && vConta == 1)
				{
						ns += tC.vString;
						tr = tC;
				}
			}
			if (finde.fields.Count > 1 && vConta == 0)
			{
				tipo = 1;
			}

			// Picks the hash slot. A multi-field index hashes the concatenated text modulo
			// mh.maxHat. A single field reuses the key computed when the row was composed. Type 3
			// rebuilds the key from the text through SetKeyFromString.
			if (tipo == 0 && tr != null)
			{
				if (finde.fields.Count > 1)
				{
					if (typeIndex == 3)
					{
						this.SetKeyFromString (ns, finde, tr, mh.maxHat);
					}
					else
					{
						distPorDispersion = (uint)ns.GetHashCode() % mh.maxHat;
					}
				}
				else
				{
					distPorDispersion = tr.key;
					if (typeIndex == 3)
					{
						this.SetKeyFromString (ns, finde, tr, mh.maxHat);
					}
				}
				// Insertion: type 3 stores tr.key with its KeyBytes, and type 2 and multi-field
				// indexes store only the slot. Other single-field indexes pass the field's raw
				// bytes from bufele at posBuff, which point at the right bytes only while bufele
				// still holds the record those positions came from.
				if (typeIndex == 3)
				{
					byte lenNh = (tr.KeyBytes != null?(byte)tr.KeyBytes.Length:(byte)0);
					int w01 = mh.putHashDirect (tr.key , pUdat, ntab, ninde, tr.KeyBytes,0, lenNh, 1);
				}
				else
				{
					if (typeIndex == 2 || finde.fields.Count > 1)
					{
						int l = mh.putHashDirect (distPorDispersion, pUdat, ntab, ninde, null,0, 0, 0);
					}
					else
					{
						int l = mh.putHash (distPorDispersion, this.bufele, tr.posBuff, (byte)tr.len, pUdat, ntab, ninde);
					}
				}
			}
		}

		///Función utilizada para incluir los índices
		public short addKeys(ManHash mh, ulong pUdat)
		{
			// Indexes are numbered 0, 1, 2 and so on in groupIndex order, so reordering groupIndex
			// changes the number each index is stored under.
			byte ninde = 0;
			foreach(fIndex fi in this.groupIndex)
			{
				// The vString values set while composing the row are copied into the index's field
				// entries before they are concatenated.
				this.getValsStr (fi.fields);
				this.addKeysOne(mh, pUdat, fi, ninde++, this.nTable, fi.typeIndex);
			}

			return 0;
		}

		public void getValsStr(System.Collections.ArrayList al)
		{
			// Each listed field takes the vString of the FieldsByName entry with the same name.
			for (short j = 0; j < al.Count; j ++)
			{
				tabCampos tC = (tabCampos)al[j];
				tC.vString = ((tabCampos)this.FieldsByName[tC.name]).vString;
			}
		}

		/// <summary>
		/// Compone los datos en el bufer de registro. Lo compone a partir del datarow del datatable del
		/// clon temporal de sincronización. Esas tablas mantienen una relación 1x1 con los campos de las
		/// tablas de cabecera. Es importante aclarar que si se va a grabar un registro en una tabla de tra
		/// bajo hay que crear su propia estructura en BD, para no mezclarlos con los datos de la tabla
		/// original. El único campo mezclado es el campo clave (oidc).
		/// Los datos se utilizan tanto para la actualizacion de BD como los propios del buffer de disco.
		/// </summary>
		/// <param name="vals">Valores de la fila a grabar</param>
		/// <param name="maxhat">Tamaño máximo indexación.</param>
		/// <param name="nRead">Número de registros leidos.</param>
		/// <returns></returns>
		public int composeRow (object[] vals, uint maxhat, uint nRead)
		{
			return this.composeRow (vals, maxhat, nRead, true);
		}

		public int composeRow (DataRow dr, uint maxhat, uint nRead)
		{
			return this.composeRow (dr, maxhat, nRead, true);
		}

		public int composeRow (DataRow dr, uint maxhat, uint nRead, bool iniVal)
		{
			// Columns are checked by position against OrderedFields because ItemArray is consumed
			// by position below; a mismatch throws.
			if (!this.CheckColumnsMatch (dr.Table.Columns))
			{
				throw new Exception ("Error grave en ElemDat");
			}
			return this.composeRow (dr.ItemArray, maxhat, nRead, iniVal);
		}

		public int composeRow (object[] vals, uint maxhat, uint nRead, bool iniVal)
		{
			// Writing starts past the 7-byte header and the mask; the header is filled last, once
			// sizeEle is known.
			int p = SizeCab();
			int tamDato, nb;
			short j;
			tabCampos tC;
			object valor = null;
			// The mask size is fixed on the first row (nRead 0) and reused afterwards; for
			// example, 5 fields give ((2*5)-1)/8+1 = 2 bytes.
			if (nRead == 0)
			{
				this.sizeMaskNull = (byte)(((2 * this.FieldsByName.Count) -1)/8+1);
			}
			this.sizeEle = 0;
			p += this.sizeMaskNull;
			this.ClearNullMask ();
			for (short i = 0 ; i < this.FieldsByName.Count; i ++)
			{
				tC = this.OrderedFields[i];
				// posBuff is an absolute offset in bufele that here includes header and mask,
				// unlike after getRow.
				tC.posBuff = p;
				tamDato = nb = 0;
				valor = vals[i];
				// Null values only set their mask bit and take no bytes, so a field's offset
				// depends on which earlier fields are null.
				if (valor.Equals(System.DBNull.Value))
				{
					this.SetFieldNull (i);
				}
				else
				{
					const int cteString0a1 = 10;
					const int cteString = 0;
					const int cteDouble = 6;
					const int cteFloat = 16;
					const int cteShort = 7;
					const int cteByte04 = 5;
					const int cteByte0a1 = 9;
					const int cteInt = 1;
					const int cteUlong = 3;
					const int cteByteString = 20;
					const int cteTime = 4;

					switch (tC.tipoMem)
					{
						// The length prefix is a single byte, and only the low byte of each
						// character is stored. A 300-character string gets length 44, and only its
						// first 44 characters are written.
						case cteString:
							tC.vString = (string)valor;
							this.bufele[p] = (byte)tC.vString.Length;
							for (j = 0 ; j < this.bufele[p]; j ++)
							{
								this.bufele[j + p + 1] = (byte)tC.vString[j];
							}
							nb = tamDato = this.bufele[p] + 1;
							// For key fields, keyGet or keyGetChar computes tC.key from the value
							// and maxhat. The numeric cases also set vString, which addKeysOne
							// concatenates.
							if (tC.isKey != 0)
							{
								tC.keyGetChar (tC.vString, maxhat);
							}
							break;
						case cteString0a1:
							tC.vString = (string)valor;
							if (tC.vString.Length == 0)
							{
								this.bufele[p] = 0;
							}
							else
							{
								this.bufele[p] = (byte)tC.vString[0];
							}
							nb = tamDato = 1;
							if (tC.isKey != 0)
							{
								tC.keyGetChar (tC.vString, maxhat);
							}
							break;
						// Double and float keys lose their fractional part in the uint cast before
						// keyGet.
						case cteDouble:
							this.doubleScratch[0] = (double)valor;
							Buffer.BlockCopy(this.doubleScratch, 0, this.bufele, p, 8);
							nb = tamDato = 8;
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.doubleScratch[0], maxhat);
							}
							break;
						case cteFloat:
							this.floatScratch[0] = (float)valor;
							Buffer.BlockCopy(this.floatScratch, 0, this.bufele, p, 4);
							nb = tamDato = 4;
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.floatScratch[0], maxhat);
							}
							break;
						case cteShort:
							this.shortScratch[0] = (short)valor;
							Buffer.BlockCopy(this.shortScratch, 0, this.bufele, p, 2);
							nb = tamDato = 2;
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.shortScratch[0], maxhat);
								tC.vString = this.shortScratch[0].ToString();
							}
							break;
						case cteByte04:
							this.bufele[p] = (byte)valor;
							nb = tamDato = 1;
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.bufele[p], maxhat);
								tC.vString = this.bufele[p].ToString();
							}
							break;
						case cteByte0a1:
							this.bufele[p] = System.Convert.ToByte(valor);
							nb = tamDato = 1;
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.bufele[p], maxhat);
								tC.vString = this.bufele[p].ToString();
							}
							break;
						// Convert.ToInt32 accepts any convertible numeric value here, and 4 bytes
						// of the long scratch element are stored.
						case cteInt:
							this.longScratch[0] = System.Convert.ToInt32(valor);
							Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 4);
							nb = tamDato = 4;
							this.UpdateRange (tC.tipoDyn, this.Ranges, System.Convert.ToInt32 (this.longScratch[0]));
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.longScratch[0], maxhat);
								tC.vString = this.longScratch[0].ToString();
							}
							break;
						case cteUlong:
							this.ulongScratch[0] = System.Convert.ToUInt64(valor);
							Buffer.BlockCopy(this.ulongScratch, 0, this.bufele, p, 8);
							nb = tamDato = 8;
							if (tC.isKey != 0)
							{
								tC.keyGet (this.ulongScratch[0], maxhat);
								tC.vString = this.ulongScratch[0].ToString();
							}
							break;
						// Byte arrays get a 4-byte length prefix followed by the content.
						case cteByteString:
							this.longScratch[0] = ((byte[])valor).Length;
							Buffer.BlockCopy((byte[])valor, 0, this.bufele, p + 4, (int)this.longScratch[0]);
							Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 4);
							nb = tamDato = (int)(this.longScratch[0]+4);
							break;
						// DateTime is stored as its 8-byte Ticks, which are cast to uint when used
						// as a key.
						case cteTime:
							this.longScratch[0] = ((DateTime)valor).Ticks;
							Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 8);
							nb = tamDato = 8;
							if (tC.isKey != 0)
							{
								tC.keyGet ((uint)this.longScratch[0], maxhat);
							}
							break;
						default:
							break;
					}
				}
				p += nb;
				tC.len = tamDato;
				this.sizeEle += nb;
			}
			// Writes the header (data size in 4 bytes, table, operation, mask size) and then the
			// mask at offset 7, in the layout read expects.
			this.longScratch[0] = this.sizeEle;
			Buffer.BlockCopy(this.longScratch, 0, this.bufele, 0, 4);
			this.bufele[4] = this.nTable;
			this.bufele[5] = this.operacion;
			this.bufele[6] = this.sizeMaskNull;
			Buffer.BlockCopy(this.maskNull, 0, this.bufele, 7, (int)this.sizeMaskNull);
			return 0;
		}
		public int compose (System.Data.IDataReader oraRead, object[] vals, uint maxhat, short tipo, uint nRead)
		{
			int p = SizeCab();
			int j, tamDato, nb;
			tabCampos tC;
			object valor = null;
			object[] oraVals = null;
			// Every row composed here is stored with operation 0.
			operacion = 0;
			if (nRead == 0)
			{
				sizeMaskNull = (byte)(((2 * this.FieldsByName.Count) -1)/8+1);
			}
			this.sizeEle = 0;
			p += this.sizeMaskNull;
			this.ClearNullMask ();
			// tipo selects the value source. -1 takes vals by position and skips key computation.
			// -2 takes vals at each field's FieldFlags, set by MatchesColumns. Any other value
			// reads the whole row from the data reader into a fresh array.
			if(tipo != -1 && tipo != -2)
			{
				oraVals = new Object[this.FieldsByName.Count];
				j = oraRead.GetValues (oraVals);
			}
			for (short i = 0 ; i < this.FieldsByName.Count; i ++)
			{
				tC = this.OrderedFields[i];
				tC.posBuff = p;
				tamDato = nb = 0;
				graba = true;
				if (tipo == -1)
				{
					valor = vals[i];
				}
				else if (tipo == -2)
				{
					valor = vals[tC.FieldFlags];
				}
				else
				{
					valor = oraVals[i];
					// Si es provincia y está en la lista de provincias excluidas,
					// no se toman los valores.
					if (tC == FieldProvincia)
					{
						// A province listed in provs stops the row at once: graba becomes false, 0
						// is returned, and the header is not written.
						if (provs.Count != 0)
						{
							for (short k = 0 ; k < provs.Count; k ++)
							{
								if (System.Convert.ToInt16(valor) == (short)provs[k])
								{
									graba = false;
									return 0;
								}
							}
						}
					}

				}
				// Same encoding as composeRow, except that keys are computed only when tipo is not
				// -1 and maxhat is positive.
				if (valor.Equals(System.DBNull.Value))
				{
					this.SetFieldNull (i);
				}
				else
				{
					const int cteString0a1 = 10;
					const int cteString = 0;
					const int cteDouble = 6;
					const int cteFloat = 16;
					const int cteShort = 7;
					const int cteByte0a1 = 9;
					const int cteByte04 = 5;
					const int cteInt = 1;
					const int cteUlong = 3;
					const int cteByteString = 20;
					const int cteTime = 4;

					switch (tC.tipoMem)
					{
						case cteString:
							tC.vString = (string)valor;
							this.bufele[p] = (byte)tC.vString.Length;
							for (j = 0 ; j < this.bufele[p]; j ++)
							{
								this.bufele[j + p + 1] = (byte)tC.vString[j];
							}
							nb = tamDato = this.bufele[p] + 1;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGetChar (tC.vString, maxhat);
							}
							break;
						case cteString0a1:
							tC.vString = (string)valor;
							if (tC.vString.Length == 0)
							{
								this.bufele[p] = 0;
							}
							else
							{
								this.bufele[p] = (byte)tC.vString[0];
							}
							nb = tamDato = 1;
							if (tipo != -1 && tC.isKey != 0  && maxhat > 0)
							{
								tC.keyGetChar (tC.vString, maxhat);
							}
							break;
						case cteDouble:
							this.doubleScratch[0] = (double)valor;
							Buffer.BlockCopy(this.doubleScratch, 0, this.bufele, p, 8);
							nb = tamDato = 8;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.doubleScratch[0], maxhat);
							}
							break;
						case cteFloat:
							this.floatScratch[0] = (float)valor;
							Buffer.BlockCopy(this.floatScratch, 0, this.bufele, p, 4);
							nb = tamDato = 4;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.floatScratch[0], maxhat);
							}
							break;
						case cteShort:
							this.shortScratch[0] = (short)valor;
							Buffer.BlockCopy(this.shortScratch, 0, this.bufele, p, 2);
							nb = tamDato = 2;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.shortScratch[0], maxhat);
								tC.vString = this.shortScratch[0].ToString();
							}
							break;
						case cteByte04:
							this.bufele[p] = (byte)valor;
							nb = tamDato = 1;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.bufele[p], maxhat);
								tC.vString = this.bufele[p].ToString();
							}
							break;
						case cteByte0a1:
							this.bufele[p] = System.Convert.ToByte(valor);
							nb = tamDato = 1;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.bufele[p], maxhat);
								tC.vString = this.bufele[p].ToString();
							}
							break;
						case cteInt:
							// This path unboxes directly to int, so the reader or vals must supply
							// a boxed Int32, whereas composeRow converts.
							this.longScratch[0] = (int)valor;
							Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 4);
							nb = tamDato = 4;
							this.UpdateRange (tC.tipoDyn, this.Ranges, System.Convert.ToInt32 (this.longScratch[0]));
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.longScratch[0], maxhat);
								tC.vString = this.longScratch[0].ToString();
							}
							break;
						case cteUlong:
							this.ulongScratch[0] = System.Convert.ToUInt64(valor);
							Buffer.BlockCopy(this.ulongScratch, 0, this.bufele, p, 8);
							nb = tamDato = 8;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet (this.ulongScratch[0], maxhat);
								tC.vString = this.ulongScratch[0].ToString();
							}
							break;
						case cteByteString:
							this.longScratch[0] = ((byte[])valor).Length;
							Buffer.BlockCopy((byte[])valor, 0, this.bufele, p + 4, (int)this.longScratch[0]);
							Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 4);
							nb = tamDato = (int)(this.longScratch[0]+4);
							break;
						case cteTime:
							this.longScratch[0] = ((DateTime)valor).Ticks;
							Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 8);
							nb = tamDato = 8;
							if (tipo != -1 && tC.isKey != 0 && maxhat > 0)
							{
								tC.keyGet ((uint)this.longScratch[0], maxhat);
							}
							break;
						default:
							break;
					}
				}
				p += tamDato;
				tC.len = nb;
				this.sizeEle += tamDato;
			}
			// sizeDats accumulates the data size of every row composed here, without header or
			// mask.
			this.sizeDats += this.sizeEle;
			this.longScratch[0] = this.sizeEle;
			Buffer.BlockCopy(this.longScratch, 0, this.bufele, 0, 4);
			this.bufele[4] = this.nTable;
			this.bufele[5] = this.operacion;
			this.bufele[6] = this.sizeMaskNull;
			Buffer.BlockCopy(this.maskNull, 0, this.bufele, 7, (int)this.sizeMaskNull);
			return 0;
		}
		public int composebaja (System.Data.IDataReader oraRead)
		{
			// Builds a deletion record from the first column of the reader, which must be a boxed
			// int. It writes 4 data bytes at offset 7, operation 5 and a zero mask size in the
			// header. this.operacion is left unchanged; after read, getRow recognises operation 5
			// and decodes only the primary key.
			int p = ElemDat.SizeCab();
			int tamDato;
			int j;
			Object value = null;
			Object[] oraVals = null;
			this.sizeEle = 0;
			oraVals = new Object[1];
			j = oraRead.GetValues (oraVals) ;
			value = oraVals[0];
			this.longScratch[0] = (int)value;
			Buffer.BlockCopy(this.longScratch, 0, this.bufele, p, 4);
			tamDato = 4;
			p += tamDato;
			this.sizeEle += tamDato;
			this.sizeDats += this.sizeEle;
			this.longScratch[0] = this.sizeEle;
			Buffer.BlockCopy(this.longScratch, 0, this.bufele, 0, 4);
			this.bufele[4] = this.nTable;
			this.bufele[5] = 5;
			this.bufele[6] = 0;
			Buffer.BlockCopy(this.maskNull, 0, this.bufele, 7, 0); // No necesario en baja. 
			return 0;
		}
		public short procRegDat(Cuad iCuad, HeadBlock hbnoGraf, HeadCache hC, StreamPag fDat, ManHash mH)
		{
			// Stores the record that compose left in bufele, sizeReg bytes long, then indexes it
			// under the position where it was stored.
			ulong pUdat = 0;
			// Range-bearing records go to the spatial store with the current Ranges, and also
			// widen hC.TotalRange; the last flag is 0 for isGraf 2 and 1 otherwise. Other records
			// are appended to the plain block and take its DataPos.
			if (this.isGraf != 0)
			{
				iCuad.fmRan.Set (Ranges, 0 , this.nTable, (byte)(this.isGraf == 2?0:1));
				hC.TotalRange.addRan (Ranges);
				iCuad.putElemCuad (iCuad.fmRan, this.bufele, this.sizeReg(), ref pUdat);
			}
			else
			{
				short w01 = hbnoGraf.putElem(fDat, this.bufele, this.sizeReg(), ref hbnoGraf.next, ref hbnoGraf.sizeWriten);
				pUdat = hbnoGraf.DataPos;
			}
			// Indexing needs pUdat, so it has to come after the write.
			short w02 = this.addKeys (mH, pUdat);
			return 0;
		}
		public short procRegMod(HeadBlock hbnoGraf, HeadCache hC, StreamPag fDat)
		{
				// Appends the record the same way as procRegDat's plain path, but adds no index
				// entries.
				short w01 = hbnoGraf.putElem(fDat, this.bufele, this.sizeReg(), ref hbnoGraf.next, ref hbnoGraf.sizeWriten);
			return 0;
		}
		/// <summary>
		/// Genera la sentencia SELECT con los campos que componen el registro.
		/// </summary>
		public string genSelect (short op, string sele1, string sele2, string alias)
		{
			// op 1 selects every column; any other op lists the ordered fields, each prefixed by
			// alias when one is given.
			string sR = "SELECT ";
			string si = " ";
			if (op == 1)
			{
				sR += "*";
			} 
			else
			{
				foreach (tabCampos tC in this.OrderedFields)
				{
					sR += si;
					if (alias != null)
					{
						sR += alias + ".";
					}
					sR += tC.name;
					si = ", ";
				}
			}
			sR += " FROM " + this.tableName + " ";
			if (alias != null)
			{
				sR += " " + alias;
			}
			// The WHERE clause uses the tipoDyn 50 field and, only when that applies, the tipoDyn
			// 51 field. Quotes in the values are doubled, so a'b becomes 'a''b'.
			if (sele1 != null && this.selec1 >= 0)
			{
				sR += " WHERE " + this.OrderedFields[this.selec1].name + " = '" + sele1.Replace("'", "''") + "'";
				if (sele2 != null && this.selec2 >= 0)
				{
					sR += " AND " + this.OrderedFields[this.selec2].name + " = '" + sele2.Replace("'", "''") + "'";
				}
			} 
			return sR;
		}

		private int GetRangeOffset (short tipo)
		{
			// Maps tipoDyn to an offset: 11 and 21 give 0, 12 and 22 give 4, 13 gives 8, 14 gives
			// 12, and anything else gives -1.
			switch (tipo)
			{
				case 11:
					return 0;
				case 12:
					return 4;
				case 13:
					return 8;
				case 14:
					return 12;
				case 21:
					return 0;
				case 22:
					return 4;
				default:
					return -1;
			}
		}

		private void BuildOrderedFields()
		{
			short i = 0;
			tabCampos tC;
			// A SortedList keyed by dc_order orders the fields; two fields with the same dc_order
			// make Add throw ArgumentException.
			System.Collections.SortedList so = new System.Collections.SortedList();
			foreach (System.Collections.DictionaryEntry de in this.FieldsByName)
			{
				tC = (tabCampos)de.Value;
				so.Add (tC.dc_order, tC);
			}
			this.OrderedFields = new tabCampos[so.Count];
			for (i = 0 ; i < so.Count; i ++)
			{
				tC = (tabCampos)so.GetByIndex(i);
				// When several fields carry tipoDyn 50 or 51, the last one in order is kept.
				if (tC.tipoDyn == 50)
				{
					this.selec1 = i;
				}
				else if (tC.tipoDyn == 51)
				{
					this.selec2 = i;
				}
				// orden ties each field to its mask bit and val slot, so it must be rebuilt
				// whenever FieldsByName changes.
				tC.orden = i;
				this.OrderedFields[i] = tC;
			}
		}
		//POR CACHE
		public short addDesc(System.Data.DataRow dr, System.Data.DataRelation drel, System.Data.DataRelation drelIndex, System.Data.DataRelation drelSelec)
		{
			// Rebuilds the layout from child rows of dr: field rows through drel, index rows
			// through drelIndex and selection rows through drelSelec. Fields must be loaded and
			// ordered before the index rows are resolved, because those look fields up by name.
			this.FieldsByName.Clear();
			this.isGraf = 0;
			this.selec1 = this.selec2 = -1;
			foreach (System.Data.DataRow drChildCa in dr.GetChildRows (drel))
			{
				short tiposDyn = System.Convert.ToInt16(drChildCa["TIPO"]);
				// Rows with TIPO 500 are not turned into fields.
				if (tiposDyn != 500)
				{
					// The tabCampos is built from LONGITUD, TIPO, the upper-cased NOMBRE and
					// ORDEN.
					tabCampos tC = new tabCampos (System.Convert.ToInt16(drChildCa["LONGITUD"]), tiposDyn, drChildCa["NOMBRE"].ToString(). ToUpper (), System.Convert.ToInt16 (drChildCa["ORDEN"]));
					this.FieldsByName.Add (drChildCa["NOMBRE"].ToString().ToUpper (), tC);
					if (tC.tipoDyn >= 11 && tC.tipoDyn <= 14)
					{
						this.isGraf = 2;
					}
					else if (tC.tipoDyn == 21 || tC.tipoDyn == 22)
					{
						this.isGraf = 1;
					}
				}
			}
			this.BuildOrderedFields();
			this.groupIndex.Clear ();
			{
				fIndex tI = null;
				foreach (System.Data.DataRow drChild1 in dr.GetChildRows (drelIndex))
				{
					if (drChild1["NOMBRE"] != System.DBNull.Value)
					{
						int val = System.Convert.ToInt32(drChild1["NUMINDE"]);
						string t = ((string)drChild1["NOMBRE"]).ToUpper ();
						// Index rows are grouped by consecutive NUMINDE values. A new fIndex
						// starts whenever the number changes, so rows of one index must arrive
						// together or the index is split.
						if (tI == null || tI.num != val)
						{
							this.groupIndex.Add (tI = new fIndex (System.Convert.ToInt16(drChild1["TINDEX"]), val));
						}
						// Adds the field to the index and marks it as a key, so compose computes
						// its key.
						tI.fields.Add (this.FieldsByName[t]);
						((tabCampos)this.FieldsByName[t]).isKey = 1;
					}
				}

				this.groupSelec.Clear ();
				fIndex tIS = null;
				// Selection groups use the same consecutive grouping by NUMSELEC, with TSELEC as
				// their type.
				foreach (System.Data.DataRow drChild1 in dr.GetChildRows (drelSelec))
				{
					int val = System.Convert.ToInt32(drChild1["NUMSELEC"]);
					string t = ((string)drChild1["NOMBRE"]).ToUpper ();
					if (tIS == null || tIS.num != val)
					{
						this.groupSelec.Add (tIS = new fIndex (System.Convert.ToInt16(drChild1["TSELEC"]), val));
					}
					tIS.fields.Add (this.FieldsByName[t]);
				}
				// Needs OrderedFields, which BuildOrderedFields has just rebuilt.
				this.AssignSpecialFields ();
			}
			// val is resized to the new field count.
			this.val = new object[this.FieldsByName.Count];
			return 0;
		}



		internal void AssignSpecialFields ()
		{
			tabCampos tC;
			// Exact names are matched first, and a later exact match overwrites an earlier one.
			for (short i = 0 ; i < FieldsByName.Count; i ++)
			{
				tC = OrderedFields[i];
				if (tC.name.ToUpper() == "INITIAL_DA")
				{
					this.initialDate = tC;
				}
				else if (tC.name.ToUpper() == "END_DATE")
				{
					this.endDate = tC;
				}
				else if (tC.name.ToUpper() == "VERSION")
				{
					this.FieldVersion = tC;
				}
				else if (tC.name.ToUpper() == "DNPK")
				{
					this.PrimaryKeyField = tC;
				}
				else if (tC.name.ToUpper() == "C_PROVINCIA")
				{
					this.FieldProvincia = tC;
				}
				else if (tC.name.ToUpper() == "C_MUNICIPIO")
				{
					this.FieldMunicipio = tC;
				}
			}
			// Fallback for province and municipality: when no exact name exists, the first field
			// in order whose name starts with C_PROVINCIA or C_MUNICIPIO is taken.
			for (short i = 0 ; i < FieldsByName.Count; i ++)
			{
				tC = OrderedFields[i];
				if (this.FieldProvincia == null)
				{
					if (tC.name.ToUpper().StartsWith ("C_PROVINCIA"))
					{
						this.FieldProvincia = tC;
					}
				} 
				if (this.FieldMunicipio == null)
				{
					if (tC.name.ToUpper().StartsWith ("C_MUNICIPIO"))
					{
						this.FieldMunicipio = tC;
					}
				}
			}
		}
		//POR CLON
		public short addDesc(ElemDat seed)
		{
			// Copies another instance's layout into new tabCampos objects, so key flags and
			// positions set here do not touch the seed; seed.isGraf is copied as is.
			this.FieldsByName.Clear();
			tabCampos tC, tr;
			short j = 0;
			this.isGraf = 0;
			this.selec1 = this.selec2 = -1;

			for (j = 0 ; j < seed.FieldsByName.Count; j ++)
			{
				tr = (tabCampos)seed.FieldsByName.GetByIndex (j);
				// Each copy takes the seed's tipoMem, tipoDyn, name and dc_order.
				tC = new tabCampos (tr.tipoMem, tr.tipoDyn, tr.name, tr.dc_order);
				this.FieldsByName.Add (tC.name, tC);
				this.isGraf = seed.isGraf;
			}
			this.BuildOrderedFields();

			fIndex fiSeed;
			fIndex fi;
			short i;
			tabCampos tI;
			tabCampos tC1;
			this.groupIndex.Clear ();
			// Each seed index is rebuilt with the same type and number, with its fields swapped by
			// name for this instance's copies and marked as keys.
			for (j = 0 ; j < seed.groupIndex.Count; j ++)
			{
				fiSeed = (fIndex)seed.groupIndex[j];
				fi = new fIndex (fiSeed.typeIndex, fiSeed.num);
				this.groupIndex.Add (fi);

				for (i = 0 ; i < fiSeed.fields.Count; i ++)
				{
					tI = (tabCampos)fiSeed.fields[i];
					tC1 = (tabCampos)this.FieldsByName[tI.name];
					fi.fields.Add (tC1);
					tC1.isKey = 1;
				}
			}
			// Selection groups are cleared and not copied from the seed.
			this.groupSelec.Clear ();
			this.AssignSpecialFields ();
			this.val = new object[this.FieldsByName.Count];
			return 0;
		}
		public bool validExtrac(System.Collections.SortedList values, bool forInsert)
		{
			// Accepts every input; neither argument is read.
			return true;
		}

		private bool IsValidAtDate (DateTime dateV)
		{
			DateTime dt = dateV;
			// A default DateTime (0 ticks) turns the date check off.
			if (dt.Ticks == 0)
			{
				return true;
			}
			// With a per-province date table and nProv from 1 to 99, a nonzero date stored for
			// that province replaces dateV.
			if (ManCache.dateProv != null)
			{
				if (nProv > 0 && nProv < 100)
				{
					if (ManCache.dateProv[nProv].Ticks != 0)
					{
						dt = ManCache.dateProv[nProv];
					}
				}
			}
			// Valid when initial <= date < end, where an end of 0 means open-ended; with initial
			// 100 and end 200, 199 passes and 200 fails.
			if (dt.Ticks < this.initialDateTicks || (this.endDateTicks > 0 && dt.Ticks >= this.endDateTicks))
			{
				return false;
			}
			return true;
		}

		private void UpdateRange (short tipo, Rangee ran, int vr)
		{
			// Types 21 and 22 carry a single coordinate, so they set both the minimum and maximum
			// of X or Y. Types 11 to 14 each set one bound, MinX, MinY, MaxX and MaxY
			// respectively.
			switch (tipo)
			{
				case 21:
					ran.MinX = ran.MaxX = vr;
					break;
				case 22:
					ran.MinY = ran.MaxY = vr;
					break;
				case 11:
					ran.MinX = vr;
					break;
				case 12:
					ran.MinY = vr;
					break;
				case 13:
					ran.MaxX = vr;
					break;
				case 14:
					ran.MaxY = vr;
					break;
				default:
					break;
			}
		}
	}
}
