/*
 * Pairs a description with an array of columns, both starting empty. ToString shows a fixed label
 * when the trimmed description is blank.
 */
using System;

namespace Bratetia.Data
{
	public class Scope
	{
		private string _description = "";
		private Column[] _columns = new Column[0];
		
		
		

		public Scope()
		{
		}

		public override string ToString()
		{
			
			if (this.description.Trim()=="")
			{
				return "Sin Ámbito";
			}
			
			return this.description.Trim();
		}
		
	
		

		public string description{
			get 
			{
				return _description;
			}
			set
			{
				_description = value;
			}
	
		}

		public Column[] columns{
			get 
			{
				return _columns;
			}
			set
			{
				_columns = value;
			}
		}
		
	}
}
