using System;
using System.Collections.Generic;
using System.Linq;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.View
{
	/// <summary>
	/// What a search control edits, kept in the control's Tag: its query column and, for a coded
	/// column, the code list whose values fill the control's combo.
	/// </summary>
	public class ControlInfo
	{
		private readonly Document document;

		public ControlInfo(Document document, DataSourceColumn column)
		{
			this.document = document;
			Column = column;
			CodeList = column.CodeList;
		}

		public DataSourceColumn Column { get; private set; }

		public CodeListInfo CodeList { get; private set; }

		/// <summary>
		/// The codes of the code table (a vector layer of that name first, else a table provider),
		/// narrowed by the values already entered for the list's filter columns (values are keyed
		/// by column name). Null when the column has no code list, its table is not in the
		/// document, or a filter column has no value yet.
		/// </summary>
		public List<CodeData> GetCodeListValues(IDictionary<string, string> values)
		{
			if (CodeList == null)
				return null;
			VectorLayer layer = document.SearchVectorLayer(CodeList.TableName);
			IVectorProvider provider = layer != null ? layer.Provider : document.SearchTableProvider(CodeList.TableName);
			if (provider == null)
				return null;
			LayerMetadata metadata = provider.GetMetadata(CodeList.TableName);
			if (metadata == null)
				return null;

			var criteria = new Dictionary<string, string>();
			foreach (string filter in CodeList.FilterCodes ?? new string[0])
			{
				string name = filter.Substring(filter.LastIndexOf('.') + 1);
				string value;
				if (!values.TryGetValue(name, out value))
					return null;
				criteria[name] = value;
			}

			return provider.GetAttributes(CodeList.TableName, criteria, metadata.Date)
				.Select(entity => new CodeData
				{
					Code = Convert.ToString(metadata.GetValue(entity, CodeList.CodeName)),
					Desc = String.IsNullOrEmpty(CodeList.DescName) ? String.Empty : Convert.ToString(metadata.GetValue(entity, CodeList.DescName))
				})
				.ToList();
		}
	}
}
