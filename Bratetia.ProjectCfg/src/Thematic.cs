/*
 * Thematic map definition for one layer and table: an ordered list of drawing cases, each holding
 * patterns over column values. For a data row, DrawingToolsForValues and
 * DrawingToolsAndTextForValues return the tools of the first case whose patterns all match. Test
 * reads each pattern either as an interval, when the text contains ':', or as a list separated by
 * ';'. An exception raised while testing ends the search with whatever had been found so far.
 */
namespace Bratetia
{
	using System;
	using System.Windows.Forms;
	using System.Data;
	using System.Collections;
	using System.Collections.Specialized;
	using Bratetia.AliasManager;

	/// <summary>
	/// Summary description for Thematic.
	/// </summary>
	public class Thematic
	{
		private string name = "", layerAlias;
		private long layer, table;
		private string tableAlias;
		private StringCollection columns = new StringCollection();
		private SortedList columnsType = new SortedList();
		private InnerObjectCollection drawingCases = new InnerObjectCollection();

		public Thematic()
		{
		}

		public Thematic(string name)
		{
			this.name = name;
		}

		public string Name { get { return this.name; } set { this.name = value; } }
		public string LayerAlias { get { return this.layerAlias; } set { this.layerAlias = value; } }
		/// <summary>
		/// Same alias-based id recovery as Query.Layer.
		/// </summary>
		public long Layer
		{
			get 
			{ 
				if (this.layerAlias != null && this.layerAlias != "" && DataAliasManager.GetAlias(this.layer) == "")
				{
					long newLayer = DataAliasManager.GetIdPrefix(this.layerAlias);
					if (newLayer > 0) this.layer = newLayer;
				}
				return this.layer; 
			}
			set 
			{ 
				this.layer = value; 
				string alias = DataAliasManager.GetAlias(value);
				// Unlike Query, any non-null alias is stored here, including an empty one.
				if (alias != null) this.layerAlias = alias;
			}
		}

		public string TableAlias { get { return this.tableAlias; } set { this.tableAlias = value; } }
		public long Table
		{
			get 
			{ 
				if (this.tableAlias != null && this.tableAlias != "" && DataAliasManager.GetAlias(this.table) == "")
				{
					long newTable = DataAliasManager.GetIdPrefix(this.tableAlias);
					if (newTable > 0) this.table = newTable;
				}
				return this.table; 
			}
			set 
			{ 
				this.table = value;
				string alias = DataAliasManager.GetAlias(value);
				if (alias != null) this.tableAlias = alias;
			}
		}
		public StringCollection Columns { get { return this.columns; } set { this.columns = value; } }
		public SortedList ColumnsType { get { return this.columnsType; } set { this.columnsType = value; } }
		public InnerObjectCollection DrawingCases { get { return this.drawingCases; } set { this.drawingCases = value; } }

		//return the drawing tools of the first matching case in key 0 and the text to display in key 1
		public object[] DrawingToolsAndTextForValues(DataRow drValues)
		{
			object[] result = new Object[2];
			// Any exception from Test is swallowed and the partly filled array is returned, so
			// both slots may be null.
			try
			{
				for (int i = 0; i < drawingCases.Count; i++)
				{
					if (Test(drValues, drawingCases[i]))
					{
						result[0] = drawingCases[i].DrawingCasesTools;
						// With no colon, result[1] stays null; otherwise it gets the text before
						// the first colon, so Red:roads gives Red.
						string[] texts = drawingCases[i].Description.Split(':');
						if (texts.Length <= 1) break;

						result[1] = texts[0];
						break;
					}
				}
			}
			catch
			{
			}
            return result;
		}

        
		public DrawingTools DrawingToolsForValues(DataRow drValues)
		{
			// Returns null both when no case matches and when testing throws.
			try
			{
				for (int i = 0; i < drawingCases.Count; i++)
				{
					if (Test(drValues, drawingCases[i]))
					{
						return drawingCases[i].DrawingCasesTools;
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// A case matches only when every pattern entry other than the DrawingTools and DESCRIPTION
		/// keys passes, so a case with no other keys matches any row.
		/// </summary>
		private bool Test(DataRow drValues, InnerObject drPatterns)
		{
			for (int i = 0; i < drPatterns.GridColumns.Count; i++)
			{
				if ((drPatterns.GridColumns.GetKey(i).ToString() != "DrawingTools") && (drPatterns.GridColumns.GetKey(i).ToString() != "DESCRIPTION"))
				{
					// A null row is tested as DBNull, which passes a '-' list entry and fails any
					// numeric interval.
					object valueToTest = DBNull.Value;
					if (drValues != null)
					{
						// The key is used as the row's column name; a name the row lacks makes the
						// indexer throw, and the public callers catch that.
						valueToTest = drValues[(string)drPatterns.GridColumns.GetKey(i)];
					}
					string str = drPatterns.GridColumns.GetByIndex(i).ToString();
					bool cTest;
					// The value's runtime type picks the interval check: strings compare as text,
					// dates parse the ends as dates, and anything else is converted to double.
					if (str.IndexOf(':') != -1)
					{
						if (valueToTest is String)
						{
							cTest = TestInterval((String)valueToTest, str);
						}
						else if (valueToTest is DateTime)
						{
							cTest = TestInterval((DateTime)valueToTest, str);
						}
						else
						{
							cTest = TestInterval(valueToTest, str);
						}
						if (!(cTest)) return false;
					
					}
					else
					{
						cTest = TestList(valueToTest, str);
						if (!(cTest)) return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// A list matches when any trimmed, non-empty entry matches. '*' matches any non-null value
		/// and '-' matches DBNull. Other entries compare case-insensitively with the value's
		/// trimmed text, with dates as short date strings. Because DBNull's text is NULL, the entry
		/// null also matches it.
		/// </summary>
		private bool TestList(object obj, string str)
		{
			string objString;
			if (obj is DateTime)
			{
				objString = ((DateTime)obj).ToShortDateString();
			}
			else if (obj == DBNull.Value)
			{
				objString = "NULL";
			}
			else
			{
				objString = obj.ToString().Trim();
			}
            string[] cases = str.Split(';');
			foreach (string unitCase in cases)
			{
				string unitString = unitCase.Trim();
				if (unitString != "")
				{
					if (unitString == "*" && obj != DBNull.Value) return true;
					if (unitString == "-" && obj == DBNull.Value) return true;
					if (unitString.ToUpper() == objString.ToUpper()) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Intervals are open at the start and closed at the end: 10:20 accepts 15 and 20 but not
		/// 10. An empty end leaves that side unbounded, so :5 means at most 5. Any conversion error
		/// returns false.
		/// </summary>
		private bool TestInterval(object obj, string str)
		{
			try
			{
				double objValue = Convert.ToDouble(obj);

				string[] ends = str.Split(':');

				ends[0] = ends[0].Trim();
				if (ends[0] != "")
				{
					double beginInterval = Convert.ToDouble(ends[0]);
					if (objValue <= beginInterval) return false;
				}
                
				ends[1] = ends[1].Trim();
				if (ends[1] != "")
				{
					double endInterval = Convert.ToDouble(ends[1]);
					if (objValue > endInterval) return false;
				}
				return true;
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Same bounds applied to text through string.Compare, which is culture-sensitive. Nothing
		/// here catches exceptions, so they reach Test's callers.
		/// </summary>
		private bool TestInterval(string obj, string str)
		{

			string[] ends = str.Split(':');

			ends[0] = ends[0].Trim();
			if (ends[0] != "")
			{
				if (string.Compare(obj,ends[0]) <= 0 ) return false;
			}
             
			ends[1] = ends[1].Trim();
			if (ends[1] != "")
			{
				if (string.Compare(obj,ends[1]) > 0 ) return false;
			}
			return true;
		}

		private bool TestInterval(DateTime obj, string str)
		{

			string[] ends = str.Split(':');

			ends[0] = ends[0].Trim();
			if (ends[0] != "")
			{
				// DateTime.Parse reads the end using the current culture and throws on text it
				// cannot parse; Test's callers catch that.
				DateTime startDate = DateTime.Parse(ends[0]);
				if (obj.CompareTo(startDate) <= 0 ) return false;
			}
                
			ends[1] = ends[1].Trim();
			if (ends[1] != "")
			{
				DateTime endDate = DateTime.Parse(ends[1]);
				if (obj.CompareTo(endDate) > 0 ) return false;
			}
			return true;
		}
	}
}
