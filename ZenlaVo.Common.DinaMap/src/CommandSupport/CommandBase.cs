/*
 * Base class for commands that register with a command manager, share the manager's document, and
 * keep UI-facing state (enabled, visible, checked, tooltip) that is pushed to registered listeners
 * on every real change. Execute and Terminate go through the command manager. The lifecycle hooks
 * OnActivated, OnInterrupted, OnResumed and OnDeactivated only tell listeners the state changed,
 * and subclasses override them to add behaviour. The document hooks are empty virtuals except
 * OnSelectedVisualizationChanged, which re-evaluates Enabled when EnabledWithVisualization is on.
 * Enabling the manager's default command while no command is active executes it at once.
 */
namespace ZenlaVo.Common.DinaMap.CommandSupport
{
    #region Using Directives

    using System.Collections.Generic;

    using ZenlaVo.Common.DinaMap.DocumentModel;
    using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;
    using ZenlaVo.Common.DinaMap.Interfaces;
    using ZenlaVo.Common.Types.Providers;

    #endregion

    public abstract class CommandBase : ICommand
    {
        #region Fields

        /// <summary>
        /// Listeners are notified in insertion order. Nothing checks for duplicates, so a listener
        /// added twice receives every notification twice.
        /// </summary>
        private readonly List<ICommandListener> listeners;
        private bool enabled;
        private bool visible;
        private bool @checked;
        private string toolTipText;
        /// <summary>
        /// When true, Enabled is tied to the document having a selected visualization, re-checked
        /// in OnSelectedVisualizationChanged.
        /// </summary>
        private bool enabledWithVisualization;
        #endregion

        #region Constructors

        protected CommandBase(ICommandManager commandManager)
        {
            CommandType = CommandType.Execute;
            Document = commandManager.Document;
            CommandManager = commandManager;
            // Registration runs before the listener list and the enabled/visible defaults are set,
            // so during this call the command reports Enabled and Visible as false and has no
            // listener list.
            commandManager.RegisterCommand(this);
            listeners = new List<ICommandListener>();
            // The fields are written directly rather than through the properties, so no
            // notifications fire and the default-command auto-execute check in the Enabled setter
            // is skipped.
            enabled = true;
            visible = true;
        }

        #endregion

        #region Properties

        protected Document Document { get; private set; }

        protected bool EnabledWithVisualization
        {
            get { return enabledWithVisualization; }
            set
            {
                if (enabledWithVisualization != value)
                {
                    enabledWithVisualization = value;
                    // Turning the flag on with no visualization selected forces Enabled to false.
                    // Turning it on with one selected leaves Enabled as it is, and turning it off
                    // never changes Enabled.
                    if (enabledWithVisualization && Document.SelectedVisualization == null)
                        Enabled = false;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The new listener is told about Enabled and State right away so it matches the current
        /// state. Visible, Checked and ToolTipText are not pushed here.
        /// </summary>
        public void AddListener(ICommandListener commandListener)
        {
            listeners.Add(commandListener);
            commandListener.EnabledChanged(this);
            commandListener.StateChanged(this);
        }

        public void Execute()
        {
            // The command does not activate itself; the manager decides what happens on execution.
            CommandManager.ExecuteCommand(this);
        }

        public void Terminate()
        {
            // A no-op unless this command is the manager's active command.
            if (CommandManager.ActiveCommand == this)
                CommandManager.TerminateActiveCommand();
        }

        public virtual void OnActivated()
        {
            NotifyStateChanged();
        }

        public virtual void OnInterrupted()
        {
            NotifyStateChanged();
        }

        public virtual void OnResumed()
        {
            NotifyStateChanged();
        }

        protected virtual bool CanEnable()
        {
            // Subclasses override this to add conditions. Refresh and
            // OnSelectedVisualizationChanged feed its result into Enabled.
            return true;
        }

        protected internal virtual void Refresh()
        {
            // The Enabled setter only notifies when the value actually changes, so calling Refresh
            // repeatedly is cheap.
            Enabled = CanEnable();
        }

        public virtual bool CanDeactivate(ICommand activatingCommand)
        {
            // Always agrees to give way to the activating command unless a subclass overrides it.
            return true;
        }

        #endregion

        #region ICommand Members

        public ICommandManager CommandManager { get; private set; }

        public CommandType CommandType { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    NotifyEnabledChanged();

                    // Example: if this is the default command and nothing is active, going from
                    // false to true runs Execute immediately; going to false or having another
                    // command active does nothing more.
                    if (enabled && this == CommandManager.DefaultCommand && CommandManager.ActiveCommand == null)
                        Execute();
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    NotifyVisibleChanged();
                }
            }
        }

        public bool Checked
        {
            get { return @checked; }
            set
            {
                if (@checked != value)
                {
                    @checked = value;
                    NotifyCheckedChanged();
                }
            }
        }

        public string ToolTipText
        {
            get { return toolTipText; }
            set
            {
                // String comparison is by value, so assigning an equal string, or null over null,
                // raises no notification.
                if (toolTipText != value)
                {
                    toolTipText = value;
                    NotifyToolTipTextChanged();
                }
            }
        }

        /// <summary>
        /// Assigning State raises no notification; listeners hear of state changes only through the
        /// lifecycle hooks.
        /// </summary>
        public CommandState State { get; set; }

        public string Description { get; set; }

        public object Tag { get; set; }

        public object ListenerData { get; protected set; }

        public virtual void AddListenerData(object listenerData)
        {
            // Each call replaces the previous value, so only the last listener data is kept.
            ListenerData = listenerData;
        }

        public virtual void OnDeactivated()
        {
            NotifyStateChanged();
        }

        #endregion

        #region Private Methods

        private void NotifyStateChanged()
        {
            // A listener must not call AddListener from inside a notification, because changing
            // the list during foreach throws InvalidOperationException.
            foreach (ICommandListener commandListener in listeners)
                commandListener.StateChanged(this);
        }

        private void NotifyEnabledChanged()
        {
            foreach (ICommandListener commandListener in listeners)
                commandListener.EnabledChanged(this);
        }

        private void NotifyVisibleChanged()
        {
            foreach (ICommandListener commandListener in listeners)
                commandListener.VisibleChanged(this);
        }

        private void NotifyCheckedChanged()
        {
            foreach (ICommandListener commandListener in listeners)
                commandListener.CheckedChanged(this);
        }

        private void NotifyToolTipTextChanged()
        {
            foreach (ICommandListener commandListener in listeners)
                commandListener.ToolTipTextChanged(this);
        }

        #endregion
        #region Document Methods

        public virtual void OnDocumentCreated() { }

        public virtual void OnDocumentLoading() { }

        public virtual void OnLoadingVectorProvider(IVectorProvider provider) { }

        public virtual void OnLoadedVectorProvider(IVectorProvider provider) { }

        public virtual void OnDocumentLoaded() { }

        public virtual void OnDocumentSaved() { }

        public virtual void OnVectorLayerAdded(VectorLayerEventArgs e) { }

        public virtual void OnVectorLayerRemoved(VectorLayerEventArgs e) { }

        public virtual void OnVectorLayerMetadataChanged(VectorLayerEventArgs e) { }

        public virtual void OnVectorLayerNameChanged(VectorLayerEventArgs args) { }

        public virtual void OnVectorLayerDateChanged(VectorLayerEventArgs args) { }

        public virtual void OnRasterLayerAdded(RasterLayerEventArgs e) { }

        public virtual void OnRasterLayerRemoved(RasterLayerEventArgs e) { }

        public virtual void OnVisualizationAdded(VisualizationEventArgs e) { }

        public virtual void OnVisualizationRemoved(VisualizationEventArgs e) { }

        public virtual void OnSelectedVisualizationChanged()
        {
            // With the flag on, a deselected visualization turns the command off, and a selected
            // one enables it only if CanEnable also agrees. With the flag off nothing changes, so
            // overriding classes must handle Enabled themselves.
            if (EnabledWithVisualization)
                Enabled = Document.SelectedVisualization != null && CanEnable();
        }

        public virtual void OnSelectedVectorLayerChanged() { }

        public virtual void OnSelectedRasterLayerChanged() { }

        public virtual void OnGuideLayerChanged() { }

        public virtual void OnParentLayerChanged(VectorLayerEventArgs e) { }

        public virtual void OnSelectedTableChanged() { }

        public virtual void OnSelectionChanged(SelectionEventArgs e) { }

        public virtual void OnSelectionSubGeometriesChanged(SelectionSubGeometriesEventArgs e) { }

        public virtual void OnVisualizationNameChanged(Visualization visualization) { }

        public virtual void OnVisualizationGroupChanged(Visualization visualization) { }

        public virtual void OnSRIDChanged(int fromSRID, int toSRID) { }

        public virtual void OnVisualizationLayerAdded(VisualElementEventArgs e) { }

        public virtual void OnVisualizationLayerRemoved(VisualElementEventArgs e) { }

        public virtual void OnVisualizationLayerLayoutChanged(Visualization visualization) { }

        public virtual void OnVisualizationLoadingSettings(Visualization visualization) { }

        public virtual void OnVisualizationLoadedSettings(Visualization visualization) { }

        public virtual void OnVisualizationSelectedElementChanged(Visualization visualization) { }

        public virtual void OnVisualizationLayerNameChanged(VisualElementEventArgs e) { }

        public virtual void OnVisualizationBeginPaint(LayerPainterEventArgs args) { }

        public virtual void OnVisualizationEndPaint(LayerPainterEventArgs args) { }

        public virtual void OnVisualizationLayerVisibleChanged(VisualElementEventArgs e) { }

        public virtual void OnVisualizationLayerEnabledChanged(VisualElementEventArgs e) { }

        public virtual void OnVisualizationLayerOpacityChanged(VisualElementEventArgs e) { }

        public virtual void OnVisualizationPositionChanged(VisualizationPositionChangedEventArgs e) { }

        public virtual void OnVisualizationExtensionChanging(VisualizationExtensionChangeEventArgs e) { }

        public virtual void OnVisualizationExtensionChanged(VisualizationExtensionChangeEventArgs e) { }

        public virtual void OnUserDataChanged(object userData) { }

        public virtual void OnDataSourcesChanged() { }

        public virtual void OnDataSourceQueryChanged(string layerName) { }

        public virtual void OnCreatingGeometries(GeometriesEventArgs args) { }

        public virtual void OnCreatedGeometries(GeometriesEventArgs args) { }

        public virtual void OnUpdatingGeometries(GeometriesEventArgs args) { }

        public virtual void OnUpdatedGeometries(GeometriesEventArgs args) { }

        public virtual void OnDeletingGeometries(GeometriesEventArgs args) { }

        public virtual void OnDeletedGeometries(GeometriesEventArgs args) { }

        public virtual void OnClearDocument() { }
        #endregion
    }
}
