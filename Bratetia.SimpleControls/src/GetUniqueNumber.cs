using System.Data;
namespace Bratetia.SimpleControls
{
	/// <summary>
	/// Summary description for GetUniqueNumber.
	/// </summary>
	public delegate int GetUniqueNumber(DataTable dt);
}
