/*
 * CommandManagerBase implements this contract to run, stack and terminate commands, forward user
 * data to registered commands, and count UI event suspensions.
 */
using ZenlaVo.Common.DinaMap.DocumentModel;

namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  public interface ICommandManager
  {
    Document Document { get; }
    ICommand DefaultCommand { get; set; }
    ICommand ActiveCommand { get; set; }

    bool ProcessKeyboardEvents { get; set; }

    // command administration
    void RegisterCommand( CommandBase command );
    void ExecuteCommand( ICommand cmd );
    void TerminateActiveCommand();

    void OnUserDataChanged( object userData );

    void SuspendUIEvents();
    void ResumeUIEvents();

    void RedrawCurrentBitmap();
    void RefreshAllCommands();
  }
}
