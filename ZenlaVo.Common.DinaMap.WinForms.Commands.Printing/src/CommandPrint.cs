/*
 * Wires one FormPrint, built once in the constructor, to command and document events. Activation
 * applies the project's selected printing template when one is set and then shows the form, and
 * creating a new document clears the form.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Printing;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Printing
{
	public class CommandPrint : CommandBase
	{
		private readonly FormPrint formPrint;

		public CommandPrint(IFramework framework, IPrintDocumentFactory printDocumentFactory)
			: base(framework.CommandManager)
		{
			EnabledWithVisualization = true;
			formPrint = new FormPrint(framework, printDocumentFactory);
		}

		public override void OnActivated()
		{
			base.OnActivated();

			string template = Document.ProjectPreferences.SelectedPrintingTemplate;

			if (!string.IsNullOrWhiteSpace(template))
				formPrint.SetTemplate(template);

			formPrint.Show();
		}

		public override void OnDocumentLoaded()
		{
			base.OnDocumentLoaded();

			string template = Document.ProjectPreferences.SelectedPrintingTemplate;
			// After a load, a blank template clears the form. Otherwise the template is reapplied
			// only while the form is visible, and a hidden form gets it at the next activation.
			if (string.IsNullOrWhiteSpace(template))
				formPrint.Reset();
			else 
			{
				if (formPrint.Visible)
					formPrint.SetTemplate(template);
			}
		}

		public override void OnDocumentCreated()
		{
			base.OnDocumentCreated();
			formPrint.Reset();
		}
	}
}
