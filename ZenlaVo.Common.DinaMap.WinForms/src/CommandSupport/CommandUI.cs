/*
 * Abstract base for commands that interact with the map view. It passes the framework's command
 * manager to its base and keeps the framework. It exposes view objects (cursor, viewer, canvas,
 * painter, transformation and sender) that only this assembly can assign. Mouse and key handlers
 * are empty virtuals for tools to override.
 */
namespace ZenlaVo.Common.DinaMap.WinForms.CommandSupport
{
    using System;
    using System.Windows.Forms;
    using Viewer;
    using ZenlaVo.Common.DinaMap.CommandSupport;
    using Interfaces;

    /// <summary>
    /// Base class for all tools and map commands, that require some interactions with the user.
    /// </summary>
    public abstract class CommandUI : CommandBase
    {
        protected IFramework Framework { get; set; }

        protected CommandUI(IFramework framework)
            : base(framework.CommandManager)
        {
            Framework = framework;
        }

        /// <summary>
        /// The setters are internal, so code in this assembly fills these in; the toolbar listeners
        /// set SenderListener just before calling Execute.
        /// </summary>
        public Cursor Cursor { get; internal set; }
        public LayerViewer LayerViewer { get; internal set; }
        public Control Canvas { get; internal set; }
        public ILayerPainter Painter { get; internal set; }
        public IViewerTransformation Trf { get; internal set; }
        public Object SenderListener { get; internal set; }

        #region event declaration

        public virtual void OnMouseDown(MouseEventArgs e) { }
        public virtual void OnMouseMove(MouseEventArgs e) { }
        public virtual void OnMouseUp(MouseEventArgs e) { }
        public virtual void OnMouseWheel(MouseEventArgs e) { }

        public virtual void OnKeyDown(KeyEventArgs e) { }
        public virtual void OnKeyUp(KeyEventArgs e) { }
        public virtual void OnKeyPress(KeyPressEventArgs e) { }

        #endregion event declaration
    }
}
