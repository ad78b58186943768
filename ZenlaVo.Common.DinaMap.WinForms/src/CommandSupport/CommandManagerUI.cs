#region Using directives.

using System.Collections.Generic;
using System.Windows.Forms;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.WinForms.Viewer;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.Types.Interfaces;

#endregion

namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
    /// <summary>
    /// Define el comportamiento básico que deben tener las clases CommandManagerUI.
    /// </summary>
    public abstract class CommandManagerUI : CommandManagerBase
    {
        #region Getter/Setter

        /// <summary>
        /// Obtiene o establecer el LayerViewer
        /// </summary>
        public LayerViewer LayerViewer { get; set; }
        /// <summary>
        /// Control en el que se está dibujando
        /// </summary>
        public Control Canvas { get; set; }
        /// <summary>Obtiene o establece el ILayerPainter.</summary>
        public ILayerPainter Painter { get; set; }
        /// <summary>Obtiene o establece el IViewerTransformation.</summary>
        public IViewerTransformation Trf { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandManagerUI"/> class.
        /// </summary>
        /// <param name="document">El objeto Document.</param>
        /// <param name="dataSourceManager">The _data source manager.</param>
        /// <param name="statusMessage">The status message.</param>
        protected CommandManagerUI(Document document, IDataSourceManager dataSourceManager, IStatusMessage statusMessage)
            : base(document, dataSourceManager, statusMessage)
        {
        }

        /// <summary>
        /// Añade el command.
        /// </summary>
        /// <param name="cmd">El ICommand.</param>
        /// <param name="item">The _chart ToolStripItem.</param>
        public ToolStripItemListener AddListener(ICommand cmd, ToolStripItem item)
        {
            // The listener is created without a cursor.
            ToolStripItemListener l = new ToolStripItemListener(cmd, item, null);
            listeners.Add(l);
            // A command with no description leaves the tooltip as it is; otherwise the description
            // goes on a new line after existing text, so registering several commands on one item
            // stacks their descriptions.
            if (!string.IsNullOrEmpty(cmd.Description))
            {
                if (string.IsNullOrEmpty(item.ToolTipText))
                    item.ToolTipText = cmd.Description;
                else
                    item.ToolTipText += "\n" + cmd.Description;
            }
            return l;
        }

        /// <summary>
        /// Añade el command.
        /// </summary>
        /// <param name="cmd">El ICommand.</param>
        /// <param name="item">The _chart ToolStripItem.</param>
        public ToolStripComboBoxItemListener AddListener(CommandUI cmd, ToolStripComboBox item)
        {
            ToolStripComboBoxItemListener l = new ToolStripComboBoxItemListener(cmd, item);
            listeners.Add(l);
            if (!string.IsNullOrEmpty(cmd.Description))
            {
                if (string.IsNullOrEmpty(item.ToolTipText))
                    item.ToolTipText = cmd.Description;
                else
                    item.ToolTipText += "\n" + cmd.Description;
            }
            return l;
        }

        /// <summary>
        /// Añade el command.
        /// </summary>
        /// <param name="cmd">El ICommand.</param>
        /// <param name="item">The _chart item.</param>
        /// <param name="cursor">The _cursor.</param>
        public ToolStripItemListener AddListener(ICommand cmd, ToolStripItem item, Cursor cursor)
        {
            ToolStripItemListener l = new ToolStripItemListener(cmd, item, cursor);
            listeners.Add(l);
            if (!string.IsNullOrEmpty(cmd.Description))
            {
                if (string.IsNullOrEmpty(item.ToolTipText))
                    item.ToolTipText = cmd.Description;
                else
                    item.ToolTipText += "\n" + cmd.Description;
            }
            return l;
        }

        /// <summary>
        /// Añade el command.
        /// </summary>
        /// <param name="cmd">El ICommand.</param>
        /// <param name="item">The _chart ButtonBase.</param>
        public ButtonListener AddListener(ICommand cmd, ButtonBase item)
        {
            // Button listeners get no tooltip text, unlike the tool strip overloads.
            ButtonListener l = new ButtonListener(cmd, item, null);
            listeners.Add(l);
            return l;
        }

        /// <summary>
        /// Añade el command.
        /// </summary>
        /// <param name="cmd">El ICommand.</param>
        /// <param name="item">The _chart ButtonBase.</param>
        /// <param name="cursor">The _cursor.</param>
        public ButtonListener AddListener(ICommand cmd, ButtonBase item, Cursor cursor)
        {
            ButtonListener l = new ButtonListener(cmd, item, cursor);
            listeners.Add(l);
            return l;
        }

        /// <summary>
        /// Ejecutar la acción asociada al command especificado
        /// </summary>
        /// <param name="cmd">El ICommand.</param>
        public override void ExecuteCommand(ICommand cmd)
        {
            if (cmd != null && cmd is CommandUI)
            {
                CommandUI c = (CommandUI)cmd;

                // Only empty fields are filled, so a command that already carries its own viewer,
                // transformation, canvas or painter keeps them.
                if (c.LayerViewer == null)
                    c.LayerViewer = LayerViewer;
                if (c.Trf == null)
                    c.Trf = Trf;
                if (c.Canvas == null)
                    c.Canvas = Canvas;
                if (c.Painter == null)
                    c.Painter = Painter;
            }
            base.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Se ha cambiado el cursor
        /// </summary>
        /// <param name="cursor">El cursor</param>
        public virtual void ChangedCursor(Cursor cursor)
        {
        }

        #region Miembros de LayerViewer

        /// <summary>
        /// Gestionar evento OnMouseDown de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El MouseEventArgs.</param>
        public void OnMouseDown(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, MouseEventArgs e)
        {
            // Each mouse handler validates and stores the context before dispatching, so commands
            // always see the context of the event being handled.
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;
            foreach (CommandUI c in GetUICommands())
                c.OnMouseDown(e);
        }

        /// <summary>
        /// Gestionar evento OnMouseMove de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El MouseEventArgs.</param>
        public void OnMouseMove(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, MouseEventArgs e)
        {
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;
            foreach (CommandUI c in GetUICommands())
                c.OnMouseMove(e);
        }

        /// <summary>
        /// Gestionar evento OnMouseUp de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El MouseEventArgs.</param>
        public void OnMouseUp(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, MouseEventArgs e)
        {
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;
            foreach (CommandUI c in GetUICommands())
                c.OnMouseUp(e);
            // A one-action command ends once its click is handled, and what it drew goes with it.
            if (ActiveCommand != null && ActiveCommand.CommandType == CommandType.OneAction)
            {
                TerminateActiveCommand();
                RedrawCurrentBitmap();
            }
        }

        /// <summary>
        /// Gestionar evento OnMouseWheel de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El MouseEventArgs.</param>
        public void OnMouseWheel(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, MouseEventArgs e)
        {
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;
            foreach (CommandUI c in GetUICommands())
                c.OnMouseWheel(e);
        }

        /// <summary>
        /// Gestionar evento OnKeyDown de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El KeyEventArgs.</param>
        public void OnKeyDown(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, KeyEventArgs e)
        {
            // When keyboard processing is off, neither Escape nor shortcuts are handled, and the
            // key reaches no command.
            if (!ProcessKeyboardEvents) return;

            //Si se presiona la tecla Esc terminar la operación actual
            if (e.KeyData == Keys.Escape)
            {
                // Escape is consumed here and never reaches the commands' own OnKeyDown, even when
                // the drawing context is incomplete.
                TerminateActiveCommand();
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            //Buscar listener con ShorcutKeys asociado
            foreach (CommandListener listenerHotKey in listeners)
            {
                // Modifiers and key code must both match exactly, so Ctrl+Shift+S does not fire a
                // listener bound to Ctrl+S; listeners without a shortcut are skipped.
                if (listenerHotKey.Shortcut != Shortcut.None
                    && listenerHotKey.ShortcutKeyModifiers == e.Modifiers
                    && listenerHotKey.ShortcutKeyCode == e.KeyCode)
                {
                    // The command is told which listener fired it before it runs; commands that
                    // are not CommandUI run without this.
                    CommandUI cui = listenerHotKey.Command as CommandUI;
                    if (cui != null) cui.SenderListener = listenerHotKey;

                    // The first matching listener wins and the key is consumed, so later listeners
                    // with the same shortcut never fire and no command receives OnKeyDown for that
                    // key.
                    listenerHotKey.Command.Execute();
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    return;
                }
            }

            // Shortcuts are checked before the drawing context, so they still work when the
            // context is incomplete; only forwarding to commands needs it.
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;

            foreach (CommandUI c in GetUICommands())
                c.OnKeyDown(e);
        }

        /// <summary>
        /// Gestionar evento OnKeyUp de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El KeyEventArgs.</param>
        public void OnKeyUp(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, KeyEventArgs e)
        {
            // Unlike OnKeyDown, there is no Escape or shortcut handling here, so the KeyUp of a
            // shortcut key still reaches the enabled commands.
            if (!ProcessKeyboardEvents) return;
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;
            foreach (CommandUI c in GetUICommands())
                c.OnKeyUp(e);
        }

        /// <summary>
        /// Gestionar evento OnKeyPress de LayerViewer
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        /// <param name="e">El KeyPressEventArgs.</param>
        public void OnKeyPress(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf, KeyPressEventArgs e)
        {
            if (!ProcessKeyboardEvents) return;
            if (!PrepareParameters(layerViewer, control, painter, trf)) return;
            foreach (CommandUI c in GetUICommands())
                c.OnKeyPress(e);
        }

        /// <summary>
        /// Redibujar la capa en edición.
        /// </summary>
        public override void RedrawCurrentBitmap()
        {
            // With no painter yet, which happens until a mouse or key event has passed the checks,
            // the redraw is skipped.
            if (Painter != null)
                Painter.RedrawCurrentBitmap();
        }
        #endregion

        #region Métodos privados

        /// <summary>
        /// Prepara los parámetros.
        /// </summary>
        /// <param name="layerViewer">El LayerViewer.</param>
        /// <param name="control">El control.</param>
        /// <param name="painter">El ILayerPainter.</param>
        /// <param name="trf">El IViewerTransformation.</param>
        private bool PrepareParameters(LayerViewer layerViewer, Control control, ILayerPainter painter, IViewerTransformation trf)
        {
            // While UI events are suspended, or any drawing context is missing (no selected
            // visualization, control, painter, transformation or vector box), the event is dropped
            // and no command sees it; the stored context is only replaced once every check passes.
            if (suspendedUIEvents > 0) return false;
            if (Document.SelectedVisualization == null) return false;
            if (control == null) return false;
            if (painter == null) return false;
            if (trf == null) return false;
            if (trf.VectorBox == null) return false;

            // The last valid context from the viewer is kept on the manager so that ExecuteCommand
            // and PrepareCmd can hand it to commands outside an input event.
            LayerViewer = layerViewer;
            Canvas = control;
            Painter = painter;
            Trf = trf;
            return true;
        }

        /// <summary>
        /// Gets the UI commands.
        /// </summary>
        /// <returns></returns>
        private IEnumerable<CommandUI> GetUICommands()
        {
            // A new list is built for each event, so commands registered or unregistered while the
            // event is being dispatched do not affect the current loop.
            List<CommandUI> uiCommands = new List<CommandUI>();
            foreach (ICommand item in registeredCommands)
            {
                if (item.Enabled && item.CommandType == CommandType.Normal && item is CommandUI)
                {
                    CommandUI cmd = (CommandUI)item;
                    PrepareCmd(cmd);
                    uiCommands.Add(cmd);
                }
            }
            // The active command is appended after the enabled Observer commands, so it receives
            // each input event last; it is added even when its CommandType is not Observer, as long
            // as it is enabled.
            if (ActiveCommand is CommandUI)
            {
                CommandUI cmd = ActiveCommand as CommandUI;
                if (cmd.Enabled)
                {
                    PrepareCmd(cmd);
                    uiCommands.Add(cmd);
                }
            }
            return uiCommands.ToArray();
        }

        /// <summary>
        /// Initialize the command
        /// </summary>
        /// <param name="cmd">Command</param>
        private void PrepareCmd(CommandUI cmd)
        {
            // Every dispatched command is overwritten with the manager's current context, unlike
            // ExecuteCommand, which only fills fields the command has left null.
            cmd.LayerViewer = LayerViewer;
            cmd.Canvas = Canvas;
            cmd.Painter = Painter;
            cmd.Trf = Trf;
        }

        #endregion
    }
}
