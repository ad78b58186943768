namespace ZenlaVo.Common.DinaMap.WinApp
{
    using System.Collections.Generic;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.Types.Interfaces;

	/// <summary>
	/// Keeps the app reference only to pass it to the dialog.
	/// </summary>
	public class AssignSRIDService : IAssignSRIDService
	{
        private readonly IApp app;

        public AssignSRIDService(IApp app)
        {
            this.app = app;
        }

        #region IAssignSRIDService Members

		/// <summary>
		/// Displays a modal dialog box to assign a coordinate system to the specified file or files.
		/// </summary>
		/// <param name="files">An enumerator with the full path of the files</param>
		/// <param name="sharedSRID">True if all files share the same coordinate system</param>
		public void AssignSRID(IEnumerable<string> files, bool sharedSRID)
		{
			// The dialog is disposed as soon as SetFiles returns, so any display has to finish
			// inside that call.
			using (FormAssignSRID dlg = new FormAssignSRID(app))
				dlg.SetFiles(files, sharedSRID);
		}

        #endregion
    }
}
