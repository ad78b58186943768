/*
 * Binds a WinForms button to a command: a click executes the command, and as a registered listener
 * the button mirrors the command's Enabled, Visible and Checked changes through Util.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
  using System.Windows.Forms;
  using log4net;
  using ZenlaVo.Common.DinaMap.CommandSupport;

  public class ButtonListener : CommandListener
  {
    private readonly ButtonBase button;

    public ButtonListener(ICommand command, ButtonBase button, Cursor cursor)
      : base(command)
    {
      this.button = button;
      button.Click += (a, c) => { command.Execute(); };
      // An explicit cursor wins; otherwise one is built from the button's image, which is null
      // when the button has no image.
      SetCursor(cursor ?? GetCursorFromImage(button.Image));
      command.AddListener(this);
      Util.SetVisible(button, command.Visible);
    }

    public override void EnabledChanged(ICommand cmd)
    {
      Util.SetEnabled(button, cmd.Enabled);
    }

    public override void VisibleChanged(ICommand cmd)
    {
      Util.SetVisible(button, cmd.Visible);
    }

    public override void CheckedChanged(ICommand cmd)
    {
      Util.SetControlProperty(button, "Checked", cmd.Checked);
    }
  }
}
