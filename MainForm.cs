using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quaveza
{
    // The main window: the Scalerator and the Chord Designer on one tab each, and a menu for what
    // they offer their host.
    public class MainForm : Form
    {
        private System.Windows.Forms.TabControl tabControlPages;
        private TabPage tabPageScalerator;
        private ScaleratorControl scaleratorControl;
        private ChordDesignerForm chordDesignerForm;
        private ToolStripMenuItem menuItemPrint;
        private ToolStripMenuItem menuItemPrintPreview;
        private ToolStripMenuItem menuItemLeftHanded;

        public MainForm()
        {
            scaleratorControl = new ScaleratorControl();
            chordDesignerForm = new ChordDesignerForm();
            // Room for the larger page, the Scalerator, at its designed size below the menu and
            // the tabs.
            ClientSize = new Size(scaleratorControl.Width + 8, scaleratorControl.Height + 54);
            Text = "Quaveza Toolbox";

            menuItemPrint = new ToolStripMenuItem("&Print...", null, menuItemPrint_Click);
            menuItemPrintPreview = new ToolStripMenuItem("Print Pre&view...", null, menuItemPrintPreview_Click);
            ToolStripMenuItem menuItemFile = new ToolStripMenuItem("&File");
            menuItemFile.DropDownItems.AddRange(new ToolStripItem[] {
                menuItemPrint, menuItemPrintPreview, new ToolStripSeparator(),
                new ToolStripMenuItem("E&xit", null, delegate { Close(); }) });
            menuItemFile.DropDownOpening += menuItemFile_DropDownOpening;

            menuItemLeftHanded = new ToolStripMenuItem("&Left handed");
            menuItemLeftHanded.CheckOnClick = true;
            menuItemLeftHanded.CheckedChanged += menuItemLeftHanded_CheckedChanged;
            ToolStripMenuItem menuItemOptions = new ToolStripMenuItem("&Options");
            menuItemOptions.DropDownItems.Add(menuItemLeftHanded);

            MenuStrip menuStrip = new MenuStrip();
            menuStrip.Items.AddRange(new ToolStripItem[] { menuItemFile, menuItemOptions });

            tabControlPages = new System.Windows.Forms.TabControl();
            tabControlPages.Name = "tabControlPages";
            tabControlPages.Dock = DockStyle.Fill;
            Controls.Add(tabControlPages);
            Controls.Add(menuStrip);
            MainMenuStrip = menuStrip;

            tabPageScalerator = new TabPage("Scalerator");
            tabControlPages.TabPages.Add(tabPageScalerator);
            tabPageScalerator.Controls.Add(scaleratorControl);

            TabPage tabPageChordDesigner = new TabPage("Chord Designer");
            tabControlPages.TabPages.Add(tabPageChordDesigner);
            tabPageChordDesigner.Controls.Add(chordDesignerForm);
        }

        // Mono sizes the tab pages only once the window has its handle, so the Scalerator is
        // docked here; docked earlier it would shrink to a blank page's size. The Chord Designer
        // keeps its designed size.
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            scaleratorControl.Dock = DockStyle.Fill;
        }

        // The Scalerator has nothing to print until its first scalerate.
        private void menuItemFile_DropDownOpening(object sender, EventArgs e)
        {
            bool canPrint = tabControlPages.SelectedTab != tabPageScalerator || scaleratorControl.CanPrint;
            menuItemPrint.Enabled = canPrint;
            menuItemPrintPreview.Enabled = canPrint;
        }

        private void menuItemPrint_Click(object sender, EventArgs e)
        {
            if (tabControlPages.SelectedTab == tabPageScalerator)
                scaleratorControl.Print();
            else
                chordDesignerForm.Print();
        }

        private void menuItemPrintPreview_Click(object sender, EventArgs e)
        {
            if (tabControlPages.SelectedTab == tabPageScalerator)
                scaleratorControl.PrintPreview();
            else
                chordDesignerForm.PrintPreview();
        }

        private void menuItemLeftHanded_CheckedChanged(object sender, EventArgs e)
        {
            scaleratorControl.Lefty = menuItemLeftHanded.Checked;
            chordDesignerForm.Lefty = menuItemLeftHanded.Checked;
        }
    }
}
