/*
 * Extends the base cursor handling so that each cursor change also reaches the main window's child
 * forms. The base class handles the change first, then the same cursor is applied to every child
 * form.
 */
#region

using System;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.DinaMap.WinForms.CommandSupport;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.DinaMap.WinApp
{
    public class AppCommandManager : CommandManagerUI
    {
        private const string CURSOR_PROPERTY = "Cursor";

        public AppCommandManager(Document document, Data.IDataSourceManager dataSourceManager, IStatusMessage statusMessage)
            : base(document, dataSourceManager, statusMessage)
        {
        }

        public override void ChangedCursor(Cursor cursor)
        {
            base.ChangedCursor(cursor);
            // Passes the property name "Cursor" and the new cursor to Util.SetControlProperty for
            // each entry of FormMain.Instance.Children; an empty array sets nothing.
            Array.ForEach(FormMain.Instance.Children, form => Util.SetControlProperty(form, CURSOR_PROPERTY, cursor));
        }
    }
}
