/*
 * Pairs a table, known both by numeric id and by alias, with a column name and a default value.
 */
namespace Bratetia
{
	/// <summary>
	/// Summary description for FieldProperty.
	/// </summary>
	public class FieldProperty
	{
		private long tableId;
		private string tableAlias = "";
		private string column = "";
		private string defaultValue = "";

		public FieldProperty()
		{
		}

		public FieldProperty(string tableAlias, string column)
		{
			this.tableAlias = tableAlias;
			this.column = column;
		}

        /// <summary>
        /// Carries WriteObject(false); FieldPropertyCollection.UpdateIds rebuilds this id from
        /// TableAlias, and UpdateAlias works the other way.
        /// </summary>
        [WriteObject(false)]
        public long TableId
		{
			get { return this.tableId; }
			set { this.tableId = value; }
		}

		public string TableAlias
		{
			get { return this.tableAlias; }
			set { this.tableAlias = value; }
		}

		public string Column
		{
			get { return this.column; }
			set { this.column = value; }
		}

		public string DefaultValue
		{
			get { return this.defaultValue; }
			set { this.defaultValue = value; }
		}

	}
}
