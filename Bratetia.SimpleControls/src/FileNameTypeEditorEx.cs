namespace Bratetia.SimpleControls
{
	/// <summary>
	/// File name editor whose dialog filter comes from the property's display name, e.g.
	/// "Ruta (*.DDM)": the same editor as ZenlaVo.Common.ComponentModel's, used under this name.
	/// </summary>
	public class FileNameTypeEditorEx : ZenlaVo.Common.ComponentModel.FileNameTypeEditorEx
	{
	}
}
