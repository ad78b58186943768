/*
 * Callbacks for changes to a command's enabled, visible, state, checked and tool-tip values.
 */
namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  public interface ICommandListener
  {
    // value interface
    void EnabledChanged( ICommand cmd );
    void VisibleChanged( ICommand cmd );
    void StateChanged( ICommand cmd );
    void CheckedChanged( ICommand cmd );
    void ToolTipTextChanged( ICommand cmd );
  }
}
