using System.Drawing;
using System.Windows.Forms;

namespace GuitarGuiLib
{
	/// <summary>
	/// A tooltip whose text depends on where the mouse is in the control: the popup delegate is
	/// asked for the text at each mouse position, and null means no tip there.
	/// </summary>
	public class ToolTipHelper : ToolTip
	{
		public delegate string PopupDelegate(ToolTipHelper tip, Point clientLocation);

		public void Attach(Control control, int delay, PopupDelegate popup)
		{
			InitialDelay = delay;
			ReshowDelay = delay / 5;
			control.MouseMove += delegate(object sender, MouseEventArgs e)
			{
				string text = popup(this, e.Location);
				// Set only when the text changes, so the tip is not restarted on every move.
				if ((text ?? "") != GetToolTip(control))
				{
					SetToolTip(control, text);
				}
			};
		}
	}
}
