/*
 * Tests the move up and move down buttons of the collection editor form. Each case shows the form
 * over four items, selects a block, clicks a button found by its private field name, and reads
 * back the order of the list box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenlaVo.Common.ComponentModel;

namespace Tests.ComponentModel
{
    public class CustomCollectionEditorFormTests
    {
        /// <summary>
        /// Reads a private instance field by name, so the names passed here must match the form's
        /// field names exactly.
        /// </summary>
        private static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static string[] Move(string button, params int[] selected)
        {
            using (var form = new CustomCollectionEditorForm())
            {
                form.Collection = new List<string> { "a", "b", "c", "d" };
                form.Show();
                var list = Field<ListBox>(form, "lbItems");
                list.ClearSelected();
                foreach (int i in selected)
                    list.SetSelected(i, true);
                Field<Button>(form, button).PerformClick();
                return list.Items.Cast<string>().ToArray();
            }
        }

        [Fact]
        public void ABlockAtTheEdgeKeepsItsOrder()
        {
            // Items 0 and 1 are already at the top and items 2 and 3 at the bottom, so moving
            // either block further must change nothing.
            Assert.Equal(new[] { "a", "b", "c", "d" }, Move("buttonUp", 0, 1));
            Assert.Equal(new[] { "a", "b", "c", "d" }, Move("buttonDown", 2, 3));
        }
    }
}
