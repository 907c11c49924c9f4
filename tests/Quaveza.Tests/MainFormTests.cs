/*
 * Builds the real main window and checks its two tabs, the print items' enabling on each tab, the
 * Left handed option reaching both tools, and Exit closing the window.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quaveza.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void TheWindowHoldsBothToolsAndAMenuForThem()
        {
            MainForm form = new MainForm();
            form.Show();
            Ui.Pump(100);
            Assert.Equal("Quaveza Toolbox", form.Text);
            System.Windows.Forms.TabControl tabs = Ui.Find<System.Windows.Forms.TabControl>(form, "tabControlPages");
            Assert.Equal(new[] { "Scalerator", "Chord Designer" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
            ScaleratorControl scalerator = Ui.Find<ScaleratorControl>(tabs.TabPages[0], "scaleratorControl");
            ChordDesignerForm designer = Ui.Find<ChordDesignerForm>(tabs.TabPages[1], "chordDesignerForm");

            // File and Options are the menu strip's first two items, in the order the window adds
            // them.
            ToolStripMenuItem file = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
            ToolStripMenuItem options = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
            // The separator has empty text.
            Assert.Equal(new[] { "&Print...", "Print Pre&view...", "", "E&xit" }, file.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            // Nothing to print before the first scalerate; the Chord Designer can always print.
            file.ShowDropDown();
            // Showing the drop-down raises its opening handler, which sets Print from the selected
            // tab; here that tab is the Scalerator, before any scalerate.
            Assert.False(file.DropDownItems[0].Enabled);
            file.HideDropDown();
            tabs.SelectedIndex = 1;
            file.ShowDropDown();
            Assert.True(file.DropDownItems[1].Enabled);
            file.HideDropDown();

            // The click checks the item, and its change handler passes Lefty to both tools.
            options.DropDownItems[0].PerformClick();
            Assert.True(scalerator.Lefty);
            Assert.True(designer.Lefty);

            file.DropDownItems[3].PerformClick();
            // Exit closes the form, which hides it; the test then disposes it.
            Assert.False(form.Visible);
            form.Dispose();
        }
    }
}
