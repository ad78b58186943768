namespace ZenlaVo.Common.DinaMap.WinApp
{
    using ZenlaVo.Common.Types.Interfaces;

    /// <summary>
    /// Forwards status text to the main window; text sent while no main form exists is dropped.
    /// </summary>
    public class StatusMessageComponent : IStatusMessage
    {
        #region IStatusMessage Members

        public void SendMessage(string msg)
        {
            // "FormMain.Instance" may be null from a non-winforms or closed application
            if (FormMain.Instance != null)
                FormMain.Instance.SetStatusMessage(msg);
        }

        #endregion
    }
}
