/*
 * Holds display settings for one field of one layer: an alias, a numeric factor and a format
 * string. The constructor that takes a QueryColumn copies that column's name and these three
 * values, and Query.expandColumns later applies them back to a column whose name equals NameField
 * and whose query Table equals Layer.
 */
namespace Bratetia
{
	/// <summary>
	/// Summary description for FieldFormat.
	/// </summary>
	public class FieldFormat
	{
		private long layer;
		private string nameField = "";
		private string alias = "";
		/// <summary>
		/// Starts at 1.0, the same default QueryColumn uses.
		/// </summary>
		private double factor = 1.0;
		private string format = "";

		public FieldFormat()
		{
		}

		public FieldFormat(long layer, string nameField, string alias, double factor, string format)
		{
			this.layer = layer;
			this.nameField = nameField;
			this.alias = alias;
			this.factor = factor;
			this.format = format;
		}

		public FieldFormat(long layer, QueryColumn qc)
		{
			this.layer = layer;
			this.nameField = qc.Name;
			this.alias = qc.Alias;
			this.factor = qc.Factor;
			this.format = qc.Format;
		}

		public long Layer
		{
			get { return this.layer; }
			set { this.layer = value; }
		}

		public string NameField
		{
			get { return this.nameField; }
			set { this.nameField = value; }
		}

		public string Alias
		{
			get { return this.alias; }
			set { this.alias = value; }
		}

		public double Factor
		{
			get { return this.factor; }
			set { this.factor = value; }
		}

		public string Format
		{
			get { return this.format; }
			set { this.format = value; }
		}
	}
}
