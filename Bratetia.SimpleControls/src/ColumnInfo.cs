/*
 * Describes one column of a data row for display: the column's name, the alias users see, a
 * category, an optional numeric format, a factor that stored values are divided by for display,
 * and a read-only flag. Lists of these are kept in an untyped ArrayList and searched with the two
 * static lookups. DataRowPropertyGrid uses these lookups to map a displayed property name back to
 * its column.
 */
using System.Collections;

namespace Bratetia.SimpleControls
{
            public class ColumnInfo
              {
               string columnName;
               string category;
               string alias;
               /// <summary>
               /// Stays false unless set.
               /// </summary>
               bool visible;
               
               /// <summary>
               /// An empty format means the raw column value is shown unformatted.
               /// </summary>
               string format = "";
               /// <summary>
               /// A factor of 1 leaves values unchanged when they are divided for display and
               /// multiplied back on write.
               /// </summary>
               double divisionFactor = 1;
               /// <summary>
               /// New columns start read-only and must be set to false before edits reach the row.
               /// </summary>
               bool readOnly = true;

               public bool Visible 
               {
                  get 
                  {
                     return visible;
                  }
                  set
                    {
                        visible = value;
                     }
               }

               /// <summary>
               /// Shows the name as read-only when a ColumnInfo itself is browsed in a
               /// PropertyGrid; code can still set it.
               /// </summary>
               [System.ComponentModel.ReadOnly(true)]
               public string ColumnName 
               {
                  get 
                  {
                     return columnName;
                  }
                  set
                    {
                        columnName = value;
                     }
               }

               public string Category 
               {
                  get 
                  {
                     return category;
                  }
                  set
                    {
                        category = value;
                     }
               }

               public string Alias 
               {
                  get 
                  {
                     return alias;
                  }
                  set
                    {
                        alias = value;
                     }
               }
               public string Format 
               {
                  get 
                  {
                     return format;
                  }
                  set
                    {
                        format = value;
                     }
               }
               public double DivisionFactor 
               {
                  get 
                  {
                     return divisionFactor;
                  }
                  set
                    {
                        divisionFactor = value;
                     }
               }
               public bool ReadOnly
               {
                  get 
                  {
                     return readOnly;
                  }
                  set
                    {
                        readOnly = value;
                     }
               }

               /// <summary>
               /// Format, division factor, read-only and visible keep their field defaults.
               /// </summary>
               public ColumnInfo (string columnName, string alias, string category)
                {
                    this.columnName = columnName;
                    this.alias = alias;
                    this.category = category;
                }

	           /// <summary>
	           /// Linear scan with ordinal, case-sensitive comparison; the first match wins when
	           /// aliases repeat, and null is returned when none match. Every list element must be
	           /// a ColumnInfo, or the foreach cast throws.
	           /// </summary>
	           public static ColumnInfo GetByAlias(string alias, ArrayList columnInfoList)
	          {
                   foreach(ColumnInfo ci in columnInfoList)
				    {
				    if (ci.Alias == alias)
					      return ci;
				     }
				return null;

	          }

	          /// <summary>
	          /// Same scan as GetByAlias but on ColumnName: first match wins, and null is returned
	          /// when no name matches.
	          /// </summary>
	          public static ColumnInfo GetByName(string colName, ArrayList columnInfoList)
	          {
                   foreach(ColumnInfo ci in columnInfoList)
				    {
				    if (ci.ColumnName == colName)
					      return ci;
				     }
				return null;

	          }
            }
}
