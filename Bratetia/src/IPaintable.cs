/*
 * Lets an object draw itself on a control during its paint event.
 */
using System.Windows.Forms;

namespace Bratetia
{
	public interface IPaintable
	{
		void PaintInView(Control sender,PaintEventArgs e);
	}
}
