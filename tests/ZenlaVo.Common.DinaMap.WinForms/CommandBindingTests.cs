/*
 * Checks how commands are bound to toolbar buttons and menu items. AddListener ties a command to
 * an item; clicking the item activates the command. Every item bound to the active command is
 * shown checked. An exception thrown by a command reaches Application.ThreadException. Tool counts
 * its activations, and Failing throws on every activation.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using Xunit;

namespace Tests.DinaMapWinForms
{
    public class CommandBindingTests
    {
        /// <summary>
        /// A map tool as the program's commands are: it stays active until another one takes over.
        /// </summary>
        private class Tool : CommandUI
        {
            /// <summary>
            /// Incremented each time the command is activated, before the base activation runs.
            /// </summary>
            public int Activations;

            public Tool(IFramework framework, CommandType type) : base(framework)
            {
                CommandType = type;
            }

            public override void OnActivated()
            {
                Activations++;
                base.OnActivated();
            }
        }

        private class Failing : CommandUI
        {
            public Failing(IFramework framework) : base(framework)
            {
                CommandType = CommandType.Execute;
            }

            public override void OnActivated()
            {
                throw new InvalidOperationException("Pegar");
            }
        }

        [Fact]
        public void AButtonAndAMenuItemRunTheirCommandOnClickAndAreCheckedWhileItIsActive()
        {
            using (var fixture = new ViewerFixture())
            {
                // Both tools are StackOne, so activating one replaces the other as the active
                // command.
                var tool = new Tool(fixture.Framework, CommandType.StackOne);
                var other = new Tool(fixture.Framework, CommandType.StackOne);
                var button = new ToolStripButton("Tool");
                var menuItem = new ToolStripMenuItem("Tool");
                var toolStrip = new ToolStrip(button, new ToolStripButton("Other"));
                var menu = new MenuStrip();
                menu.Items.Add(new ToolStripMenuItem("Map", null, menuItem));
                fixture.Form.Controls.Add(toolStrip);
                fixture.Form.Controls.Add(menu);
                // The button and the menu item share one command and must show the same checked
                // state.
                fixture.Commands.AddListener(tool, button);
                fixture.Commands.AddListener(tool, menuItem);
                fixture.Commands.AddListener(other, toolStrip.Items[1]);

                button.PerformClick();

                Assert.Equal(1, tool.Activations);
                Assert.Same(tool, fixture.Commands.ActiveCommand);
                Assert.True(button.Checked);
                Assert.True(menuItem.Checked);

                // Activating the other tool makes the first one inactive and clears the checks on
                // both of its items.
                toolStrip.Items[1].PerformClick();

                Assert.Same(other, fixture.Commands.ActiveCommand);
                Assert.False(button.Checked);
                Assert.False(menuItem.Checked);

                // The menu item activates the same command as the button, so the activation count
                // rises to 2 and both items are checked again.
                menuItem.PerformClick();

                Assert.Equal(2, tool.Activations);
                Assert.True(button.Checked);
                Assert.True(menuItem.Checked);
            }
        }

        [Fact]
        public void AnErrorOfACommandRunByItsMenuItemReachesTheProgramsExceptionHandler()
        {
            using (var fixture = new ViewerFixture())
            {
                var menuItem = new ToolStripMenuItem("Pegar");
                fixture.Commands.AddListener(new Failing(fixture.Framework), menuItem);
                Exception handled = null;
                // The handler records the exception that reaches the program-wide handler; it is
                // removed in finally so no later test inherits it.
                ThreadExceptionEventHandler handler = (s, e) => handled = e.Exception;
                Application.ThreadException += handler;
                try
                {
                    menuItem.PerformClick();
                }
                finally
                {
                    Application.ThreadException -= handler;
                }

                // If the exception never reached the handler, handled is still null and this line
                // throws, which also fails the test.
                Assert.Equal("Pegar", handled.Message);
            }
        }
    }
}
