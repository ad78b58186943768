/*
 * Contract with two members for one data grid column, addressed by column name and row: SetValue
 * takes a typed-in value, and GetValue returns a value.
 */
using System.Windows.Forms;
namespace Bratetia.SimpleControls
{
	/// <summary>
	/// para afinar los eventos de DataGrid 
	/// </summary>
	public interface IDataGridProxy
	{
		void SetValue(string nombreColumna,
						object valorTecleado,
						DataGridColumnStyle cs,
						CurrencyManager cm,
						int rownum);

		object GetValue(string nombreColumna,
							int rownum,
							object valorColumna,
							DataGrid dg,
							DataGridTextBoxProxyColumn textBox);
	}
}
