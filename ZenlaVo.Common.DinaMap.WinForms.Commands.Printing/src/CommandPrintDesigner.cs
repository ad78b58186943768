/*
 * On activation, this gets the data source manager from the IoC container and keeps only the
 * internal data sources. It wraps them with the current document in a DataSourceDynamicObject and
 * hands that to the print document factory's designer.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Data;
using System.Collections.Generic;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Printing
{
	public class CommandPrintDesigner : CommandBase
	{
		private readonly IPrintDocumentFactory _printDocumentFactory;

		public CommandPrintDesigner(IFramework framework, ICommandManager commandManager, IPrintDocumentFactory printDocumentFactory)
			: base(commandManager)
		{
			this._printDocumentFactory = printDocumentFactory;
			// The command is both hidden and disabled when the preferences report a functional
			// limitation. This is decided once, at construction.
			Enabled = Visible = !framework.PreferencesManager.FunctionalLimitation;
			
		}

		public override void OnActivated()
		{
			base.OnActivated();

			var dataSourceManager = IoC.Resolve<IDataSourceManager>();
			var internalDataSources = new List<DataSource>();
			foreach (var ds in dataSourceManager.GetDataSources())
			{
				if(ds.IsInternal)
				{
					internalDataSources.Add(ds);
				}
			}
			DataSourceDynamicObject dataSourceDynamicObject = new DataSourceDynamicObject(Document, internalDataSources.ToArray());
			_printDocumentFactory.ShowDesigner(dataSourceDynamicObject);
		}
	}
}
