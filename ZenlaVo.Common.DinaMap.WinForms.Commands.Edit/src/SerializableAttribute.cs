using System;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// One attribute of an entity put on the clipboard: the column name ("table.column" for the
	/// columns of a data source query) and its value.
	/// </summary>
	public class SerializableAttribute
	{
		public String Name { get; set; }

		public Object Value { get; set; }
	}
}
