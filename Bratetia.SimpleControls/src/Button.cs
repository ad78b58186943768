namespace Bratetia.SimpleControls
{
	/// <summary>
	/// The button of the Bratetia forms: a Windows Forms button.
	/// </summary>
	public class Button : System.Windows.Forms.Button
	{
	}
}
