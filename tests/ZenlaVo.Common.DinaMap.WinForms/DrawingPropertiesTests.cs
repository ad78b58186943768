/*
 * Checks two drawing-property editors. Assigning a texture's own bitmap back to it must keep both
 * the image and the brush. Pressing Cancel in the thematic editor must return the original
 * settings object with its conditions unchanged, even after the copy shown in the editor has been
 * edited.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.WinForms.DrawingProperties;
using Xunit;

namespace Tests.DinaMapWinForms
{
    public class DrawingPropertiesTests
    {
        [Fact]
        public void ATextureKeepsItsImageWhenTheSameImageIsAssignedAgain()
        {
            using (var texture = new TextureBrushFillSettingsUI(new FillSettings()))
            {
                // The 8 by 8 size gives a width to check after the reassignment.
                texture.Bitmap = new Bitmap(8, 8);
                // As the property grid does when its editor closes without a new choice.
                texture.Bitmap = texture.Bitmap;

                Assert.Equal(8, texture.Bitmap.Width);
                Assert.NotNull(texture.Brush);
            }
        }

        [Fact]
        public void CancellingTheThematicEditorLeavesTheConditionsAsTheyWere()
        {
            var settings = new ThematicSettings { Visible = true, AttributeName = "USO" };
            settings.Conditions.Add(new ThematicConditionSettings { Op = "=", Value = "Pinar", Active = true });
            var original = new ThematicSettingsUI(settings, null);

            using (var form = new FormThematicEditor(original))
            {
                // Showing the form and pumping messages creates its controls before the test edits
                // the grid value and clicks Cancel.
                form.Show();
                Application.DoEvents();
                // The user edits the condition in the property grid, then presses Cancel.
                ((ThematicSettingsUI)form.Value).Conditions[0].Value = "Encinar";
                // The search with true looks through nested containers, because the cancel button
                // is not a direct child of the form.
                form.Controls.Find("buttonCancel", true).OfType<Button>().Single().PerformClick();

                Assert.Same(original, form.Value);
                Assert.Equal("Pinar", original.Conditions[0].Value);
            }
        }
    }
}
