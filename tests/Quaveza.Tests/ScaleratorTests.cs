using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quaveza.Tests
{
    public class ScaleratorTests
    {
        static ScaleratorControl Scalerated(string root, string pattern)
        {
            ScaleratorControl sc = Ui.Show(new ScaleratorControl());
            Ui.Find<ComboBox>(sc, "comboBoxRoot").SelectedItem = root;
            Ui.Find<ComboBox>(sc, "comboBoxType").SelectedItem = Pattern.GetByName(pattern);
            Ui.Find<Button>(sc, "buttonScalerate").PerformClick();
            Ui.Pump(50);
            return sc;
        }

        static string Caption(ScaleratorControl sc)
        {
            return Ui.Find<TextBox>(sc, "textBoxScaleInEnglish").Text;
        }

        static FretboardControl Fretboard(ScaleratorControl sc)
        {
            return Ui.Find<FretboardControl>(sc, "fretboardControl");
        }

        [Fact]
        public void ScalerateShowsTheScaleInTheSelectionBoxAndEnterDoesTheSame()
        {
            ScaleratorControl sc = Scalerated("C", "major");
            Assert.Equal("C major (Guitar Standard Tuning)", Caption(sc));
            // The box starts at the nut: the low E string's first notes are E, F and G.
            FretLocation[] notes = Fretboard(sc).OnNotes;
            Assert.Equal(new[] { 0, 1, 3 }, notes.Where(n => n.StringIndex == 0).Select(n => n.FretIndex));
            Assert.All(notes, n => Assert.InRange(n.FretIndex, 0, 4));
            Assert.Equal("E: |E  |F  |-  |G  |", Fretboard(sc).Fb.ToString().Split('\n')[5].Substring(0, 20));

            Ui.Find<ComboBox>(sc, "comboBoxType").SelectedItem = Pattern.GetByName("natural minor");
            Ui.PressEnter(Ui.Find<TextBox>(sc, "textBoxTuning"));
            Assert.Equal("C natural minor (Guitar Standard Tuning)", Caption(sc));
            Ui.Close(sc);
        }
    }
}
