namespace Internals
{
	internal partial class AspxDataReader
	{
		/// <summary>Fetches the next page of the query, of the same size as the current one.</summary>
		private void cargarBD()
		{
			int size = this.EndRow - this.StartRow + 1;
			this.StartRow = this.EndRow + 1;
			this.EndRow = this.StartRow + size - 1;
			this.ResultTable = this.Accessor.FetchTable( this.QueryHandle, this.StartRow, size );
			this.CurrentRow = 0;
		}
	}
}
