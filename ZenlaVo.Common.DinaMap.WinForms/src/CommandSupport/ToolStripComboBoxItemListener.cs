/*
 * Connects a toolbar combo box to a CommandUI. A selection change clears the form's active
 * control, records the combo as the sender and executes the command. Enabled and Visible changes
 * are mirrored onto the combo.
 */
using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;

namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
  public class ToolStripComboBoxItemListener : CommandListener
  {
    private readonly CommandUI command;
    private readonly ToolStripComboBox comboItem;

    public ToolStripComboBoxItemListener(
      CommandUI command, ToolStripComboBox comboItem)
      : base(command)
    {
      this.command = command;
      this.comboItem = comboItem;
      
      command.AddListenerData(comboItem);
      
      command.AddListener(this);

      // The handler is attached only when the hosted ComboBox exists; without it, selection
      // changes never execute the command.
      if (comboItem.ComboBox != null)
        comboItem.ComboBox.SelectedIndexChanged += this.SelectedIndexChanged;

      Util.SetVisible(comboItem, command.Visible);
    }

    private void SelectedIndexChanged(
      object sender, EventArgs e)
    {
      //Asumiendo que el owner es nuestro canvasForm
      Form f = comboItem.Owner.FindForm();
      if (f != null)
        f.ActiveControl = null; //Para que el canvas tenga el foco

      // Set before Execute so the command can read which combo triggered it.
      command.SenderListener = comboItem;
      command.Execute();
    }

    public override void EnabledChanged(ICommand cmd)
    {
      base.EnabledChanged(cmd);
      Util.SetEnabled(comboItem, cmd.Enabled);
    }

    public override void VisibleChanged(ICommand cmd)
    {
      base.VisibleChanged(cmd);
      Util.SetVisible(comboItem, cmd.Visible);
    }
  }
}
