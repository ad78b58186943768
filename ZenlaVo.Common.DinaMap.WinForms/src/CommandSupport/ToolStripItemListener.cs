namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
  using System;
  using System.Windows.Forms;
  using ZenlaVo.Common.DinaMap.CommandSupport;

  public class ToolStripItemListener : CommandListener
  {
    public ToolStripItemListener(
        ICommand command, ToolStripItem toolStripItem, Cursor cursor) :
      base(command)
    {
      ToolStripItem = toolStripItem;
      toolStripItem.Click += this.Click;
      // Unlike ButtonListener, this always has a cursor, so activation always pushes one to the
      // canvas.
      SetCursor(cursor ?? Cursors.Default);
      command.AddListenerData(toolStripItem);
      command.AddListener(this);
      // Syncs the starting visibility, since VisibleChanged fires only on later changes.
      ChangeVisible(command);
    }

    public ToolStripItem ToolStripItem { get; private set; }

    private void Click(object sender, EventArgs eventArgs)
    {
      // Only CommandUI commands record the sender. It is set before Execute so the command sees
      // the clicked item.
      if (Command is CommandUI)
        ((CommandUI)Command).SenderListener = sender;

      // Mono runs shortcut keys outside its error handler: errors go to Application.ThreadException.
      try
      {
        Command.Execute();
      }
      catch (Exception ex)
      {
        Application.OnThreadException(ex);
      }
    }

    public override void EnabledChanged(ICommand cmd)
    {
      base.EnabledChanged(cmd);
      ChangeEnabled(cmd);
    }

    public override void VisibleChanged(ICommand cmd)
    {
      base.VisibleChanged(cmd);
      ChangeVisible(cmd);
    }

    public override void CheckedChanged(ICommand cmd)
    {
      base.CheckedChanged(cmd);
      ChangeChecked(cmd.Checked);
    }

    public override void StateChanged(ICommand cmd)
    {
      base.StateChanged(cmd);
      // Buttons and menu items get their checked state mirrored from activation, so they stay
      // checked while the tool is active. CheckedChanged also writes Checked, and whichever call
      // comes last wins.
      if (ToolStripItem is ToolStripButton || ToolStripItem is ToolStripMenuItem)
      {
        //type testing  is not supported by the ToolStripItem class
        ChangeChecked(cmd.State == CommandState.Active);
      }
    }

    public override void ToolTipTextChanged(ICommand cmd)
    {
      base.ToolTipTextChanged(cmd);
      ChangeToolTipText(cmd);
    }

    private void ChangeEnabled(ICommand cmd)
    {
      Util.SetEnabled(ToolStripItem, cmd.Enabled);
    }

    private void ChangeVisible(ICommand cmd)
    {
      Util.SetVisible(ToolStripItem, cmd.Visible);
    }

    private void ChangeChecked(bool value)
    {
      Util.SetToolStripItemProperty(ToolStripItem, "Checked", value);
    }

    private void ChangeToolTipText(ICommand cmd)
    {
      Util.SetToolStripItemProperty(ToolStripItem, "ToolTipText",
                                    cmd.ToolTipText);
    }
  }
}
