/*
 * Drives the real main form to check how the Start button follows the path box and how the profile
 * radio buttons and the Custom option enable, set and clear the option check boxes and panels.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// Positions in this array line up with the characters of each expected "0"/"1" string in
		/// the profile theory.
		/// </summary>
		private static readonly string[] Options =
		{
			"chkOptionDecompress", "chkOptionExtractANM", "chkOptionExtractPCM", "chkOptionExtractWIN", "chkOptionExtractOther",
			"chkOptionExportGraphics", "chkOptionExportSound", "chkOptionExportCode", "chkOptionExportGameText", "chkOptionExportGameTextWithGraphicsChanges"
		};

		[Fact]
		public void WindowOpensWithStartDisabledUntilAPathIsTyped()
		{
			FormDriver.Run(form =>
			{
				Assert.Equal("Decompose SGS.DAT", form.Text);
				Assert.True(form.Visible);
				Button start = FormDriver.Find<Button>(form, "btnStart");
				Assert.False(start.Enabled);
				// Surrounding spaces are trimmed from the path, and a path made only of spaces
				// leaves Start disabled.
				FormDriver.Find<TextBox>(form, "txtPath").Text = "  SGS.DAT ";
				Assert.True(start.Enabled);
				Assert.Equal("SGS.DAT", FormDriver.Find<TextBox>(form, "txtPath").Text);
				FormDriver.Find<TextBox>(form, "txtPath").Text = " ";
				Assert.False(start.Enabled);
			});
		}

		[Theory]
		[InlineData("optProfileExtractAndDecompress", "1111100000")]
		[InlineData("optProfileExtractOnly", "0111100000")]
		[InlineData("optProfileExportGraphicsAndSounds", "0000011000")]
		[InlineData("optProfileExportGraphicsOnly", "0000010000")]
		[InlineData("optProfileExportGameText", "0000000010")]
		public void EachProfileSetsItsOptions(string profile, string expected)
		{
			FormDriver.Run(form =>
			{
				// Every box is first set to the opposite of its expected value under Custom, so
				// the profile must actively set each one.
				FormDriver.Find<RadioButton>(form, "optProfileCustom").Checked = true;
				for (int i = 0; i < Options.Length; i++)
					FormDriver.Find<CheckBox>(form, Options[i]).Checked = expected[i] == '0';
				FormDriver.Find<RadioButton>(form, profile).Checked = true;

				Assert.Equal(expected, string.Concat(Options.Select(o => FormDriver.Find<CheckBox>(form, o).Checked ? "1" : "0")));
				// Any profile other than Custom locks the middle options panel.
				Assert.False(FormDriver.Find<Panel>(form, "pnlOptionsMiddle").Enabled);
				// Character 5 is the export-graphics option, which alone decides whether the
				// graphics format panel is enabled.
				Assert.Equal(expected[5] == '1', FormDriver.Find<Panel>(form, "pnlGraphicsFormat").Enabled);
			});
		}

		[Fact]
		public void CustomEnablesTheOptionsAndDependentBoxesFollowTheirOption()
		{
			FormDriver.Run(form =>
			{
				CheckBox gameText = FormDriver.Find<CheckBox>(form, "chkOptionExportGameText");
				CheckBox withGraphics = FormDriver.Find<CheckBox>(form, "chkOptionExportGameTextWithGraphicsChanges");
				FormDriver.Find<RadioButton>(form, "optProfileCustom").Checked = true;
				Assert.True(FormDriver.Find<Panel>(form, "pnlOptionsMiddle").Enabled);
				Assert.False(withGraphics.Enabled);

				gameText.Checked = true;
				Assert.True(withGraphics.Enabled);
				withGraphics.Checked = true;
				// Clearing game text export both disables and unchecks the dependent
				// with-graphics-changes box.
				gameText.Checked = false;
				Assert.False(withGraphics.Enabled);
				Assert.False(withGraphics.Checked);

				FormDriver.Find<CheckBox>(form, "chkOptionExportGraphics").Checked = true;
				Assert.True(FormDriver.Find<Panel>(form, "pnlGraphicsFormat").Enabled);
				FormDriver.Find<CheckBox>(form, "chkOptionExportGraphics").Checked = false;
				Assert.False(FormDriver.Find<Panel>(form, "pnlGraphicsFormat").Enabled);
			});
		}
	}
}
