/*
 * Exits the program after three save prompts in order: geometries, data sources, then the
 * document. If any prompt returns false, the exit stops there. It then flags the document as
 * exiting, unloads providers, resets undo/redo and clears Modified before closing the main form.
 */
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;

namespace ZenlaVo.Common.DinaMap.WinApp.MdiCommands
{
	/// <summary>
	/// Command to exit the program
	/// </summary>
	public class CommandExit : CommandUI
	{
		public CommandExit(IFramework framework) : base(framework) {}

		public override void OnActivated()
		{
			base.OnActivated();
			if (!DocumentOperations.SaveGeometriesIfModified(Document, Framework)) return;
			if (!DocumentOperations.SaveDataSourcesIfModified(Framework)) return;
			if (!DocumentOperations.SaveDocumentIfModified(Document, Framework)) return;

			Document.Exiting = true;
			Document.UnloadAllProviders();
			Framework.UndoRedoManager.Initialize();
			Document.Modified = false;

			FormMain.Instance.Close();
		}
	}
}
