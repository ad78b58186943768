/*
 * Defines the command contract the manager drives. It reads CommandType, Enabled and Description,
 * writes State, calls OnActivated, OnInterrupted, OnResumed and OnDeactivated, and asks
 * CanDeactivate before every pop.
 */
namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  public interface ICommand
  {
    ICommandManager CommandManager { get; }

    CommandType CommandType { get; }
    bool Enabled { get; set; }
    bool Visible { get; set; }

    CommandState State { get; set; }
    string Description { get; set; }
    bool Checked { get; set; }
    string ToolTipText { get; set; }

    object Tag { get; set; }
    object ListenerData { get; }

    void AddListener( ICommandListener commandListener );
    void AddListenerData( object listenerData );

    // command events
    void Execute();
    void OnActivated();
    void OnDeactivated();
    void OnInterrupted();
    void OnResumed();
    bool CanDeactivate( ICommand activatingCommand );
  }
}
