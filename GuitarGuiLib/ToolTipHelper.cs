using System.Drawing;
using System.Windows.Forms;

namespace GuitarGuiLib
{
	/// <summary>
	/// A tooltip whose text depends on where the mouse is in the control: the popup delegate is
	/// asked for the text at each mouse position, and null means no tip there. A tip shows once
	/// the mouse has rested on the same text for the delay.
	/// </summary>
	public class ToolTipHelper : ToolTip
	{
		public delegate string PopupDelegate(ToolTipHelper tip, Point clientLocation);

		public void Attach(Control control, int delay, PopupDelegate popup)
		{
			Timer timer = new Timer();
			timer.Interval = delay;
			string text = null;
			Point location = Point.Empty;

			control.MouseMove += delegate(object sender, MouseEventArgs e)
			{
				string newText = popup(this, e.Location);
				// Only a change of text starts the wait again, so the tip stays put while the
				// mouse moves over the same thing.
				if (newText != text)
				{
					Hide(control);
					timer.Stop();
					text = newText;
					location = e.Location;
					if (text != null)
					{
						timer.Start();
					}
				}
			};
			control.MouseLeave += delegate
			{
				timer.Stop();
				Hide(control);
				text = null;
			};
			control.Disposed += delegate
			{
				timer.Dispose();
			};
			timer.Tick += delegate
			{
				timer.Stop();
				// Below the pointer: a tip under it would take the mouse from the control.
				Show(text, control, location.X, location.Y + SystemInformation.CursorSize.Height);
			};
		}
	}
}
