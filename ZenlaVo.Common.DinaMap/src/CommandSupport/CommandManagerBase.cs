/*
 * Keeps a stack of active map commands and passes document and data-source notifications on to
 * every registered command. ExecuteCommand uses CommandType to decide what a command does: it runs
 * once, it is ignored, it stacks over the current command and interrupts it, or it clears the
 * stack first. TerminateActiveCommand pops the top command and resumes the next enabled command
 * below it. When the stack empties, it falls back to the default command. Every pop first asks the
 * leaving command CanDeactivate, so any stacked command can veto a switch. The constructor wires
 * the document's events to handlers that call the matching CommandBase method on each registered
 * command.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Interfaces;
using System;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.DocumentModel.EventArguments;

namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  /// <summary>
  /// Subclasses must supply RedrawCurrentBitmap and may override ExecuteCommand, OnEnterCommand and
  /// OnLeaveCommand.
  /// </summary>
  public abstract class CommandManagerBase : ICommandManager
  {
    /// <summary>
    /// Holds every command that receives the forwarded notifications. RegisterCommand adds only
    /// CommandBase instances, and each handler casts every entry to CommandBase, so anything a
    /// subclass adds directly must also be one or the cast throws InvalidCastException.
    /// </summary>
    protected readonly List<ICommand> registeredCommands;
    private readonly IStatusMessage statusMessage;
    /// <summary>
    /// Fallback restarted by TerminateActiveCommand when the stack empties; the DefaultCommand
    /// setter only ever stores null or a StackMany command.
    /// </summary>
    private ICommand defaultCommand;
    /// <summary>
    /// A nesting depth, not a flag: Suspend, Suspend, Resume leaves it at 1, so each
    /// SuspendUIEvents needs its own ResumeUIEvents.
    /// </summary>
    protected int suspendedUIEvents;

    protected readonly List<ICommandListener> listeners;
    /// <summary>
    /// The top entry is the active command; entries below it were interrupted and wait to be
    /// resumed by TerminateActiveCommand.
    /// </summary>
    protected readonly Stack<ICommand> queuedCommands;

    public abstract void RedrawCurrentBitmap();

    #region ICommandManager Members
    /// <summary>
    /// Set once in the constructor, which also subscribes to this document's events.
    /// </summary>
    public Document Document { get; private set; }
    public ICommand DefaultCommand
    {
      get
      {
        return defaultCommand;
      }

      set
      {
        if ( defaultCommand == value )
          return;
        // A non-null command of any type other than StackMany is ignored without error, and the
        // previous default stays; null is accepted and clears the default.
        if ( value != null && value.CommandType != CommandType.StackMany )
        {
          return;
        }
        // Assigning also starts the command at once; a null value reaches ExecuteCommand, which
        // returns on null.
        defaultCommand = value;
        ExecuteCommand( defaultCommand );
      }
    }
    public ICommand ActiveCommand
    {
      get
      {
        // An empty stack means no command is active.
        if ( queuedCommands.Count <= 0 )
          return null;
        return ( queuedCommands.Peek() );
      }

      set
      {
        // Setting routes through ExecuteCommand, so ActiveCommand can still return the old command
        // afterwards: a disabled, Observer or Execute value, or a CanDeactivate veto, leaves the
        // stack unchanged.
        ExecuteCommand( value );
      }
    }
    public bool ProcessKeyboardEvents { get; set; }

    /// <summary>
    /// False unless set, so executing the default command normally pops the whole stack first; when
    /// true, the default stacks over the current command like StackMany.
    /// </summary>
    public bool AllowStackDefaultCommand { get; set; }

    /////////////////////////////////////////////////////////////////////////////
    public void RegisterCommand( CommandBase command )
    {
      // There is no duplicate check, so a command registered twice receives every notification
      // twice.
      registeredCommands.Add( command );
    }

    /////////////////////////////////////////////////////////////////////////////
    public virtual void ExecuteCommand( ICommand cmd )
    {
      // Null and disabled commands are dropped with no change to the stack, states or status
      // message.
      if ( ( cmd == null ) || ( cmd.Enabled == false ) )
        return;

      // Observer commands are never activated here; if registered, they only receive the forwarded
      // notifications.
      if ( cmd.CommandType == CommandType.Observer )

      {
        return;
      }


      // Execute commands run once through OnActivated and leave the stack, states and status
      // message untouched, so the active command keeps running.
      if ( cmd.CommandType == CommandType.Execute )
      {
        cmd.OnActivated();
        return;
      }

      if ( queuedCommands.Count > 0 )
      {
        var activeCommand = queuedCommands.Peek();

        // don't need to treat a command, which is the active one, twice
        if ( activeCommand == cmd )
        {
          return;   // parameter validation cannot change -- command is just clicked twice
        }
        else
        {
          // The status is blanked before any pop. If a CanDeactivate veto then aborts the switch,
          // the status stays blank while the old command remains active.
          statusMessage.SendMessage( "" );
        }
      }

      // the command has to be in the stack only once, or expressed differently,
      // StackOne means all others get popped.
      if ( cmd.CommandType == CommandType.StackOne ||
          ( cmd == defaultCommand && !AllowStackDefaultCommand ) )
      {
        // Pops from the top down, asking each command CanDeactivate(cmd). Example: with stack
        // [Default, Measure] and a StackOne Edit, Measure and then Default go Idle and get
        // OnDeactivated, and Edit is pushed alone. If Measure refuses, nothing is popped and Edit
        // never starts. If only Default refuses, Measure stays popped and Default stays on top,
        // still Interrupted and not resumed.
        while ( queuedCommands.Count > 0 )
        {
          if ( !PopCommand( cmd ) )
            return;
        }
      }
      // otherwise interrupt the top command
      else if ( queuedCommands.Count > 0 )
      {
        // Every other stacking type, OneAction included, leaves the top command on the stack but
        // marks it Interrupted. Example: [Default] plus StackMany Measure gives [Default
        // (Interrupted), Measure (Active)]. A command already lower in the stack is pushed again,
        // not moved.
        ICommand c = queuedCommands.Peek();
        c.State = CommandState.Interrupted;
        c.OnInterrupted();
      }

      // send new descripion to status bar
      statusMessage.SendMessage( cmd.Description ?? "" );

      queuedCommands.Push( cmd );
      // State becomes Active before OnActivated, so the command sees itself active and on top
      // while activating; OnEnterCommand runs only after activation.
      cmd.State = CommandState.Active;

      cmd.OnActivated();

      OnEnterCommand();
    }

    /////////////////////////////////////////////////////////////////////////////
    public void TerminateActiveCommand()
    {
      // Pops the top with no activating command, and a veto leaves everything unchanged. On an
      // empty stack the pop succeeds and control falls through to starting the default command.
      if ( !PopCommand( null ) )
        return;
      while ( queuedCommands.Count > 0 )
      {

        ICommand cmd = queuedCommands.Peek();
        // The first enabled command below is resumed with OnResumed, not OnActivated. Its
        // description is re-sent only when non-empty, so an empty one leaves the previous status
        // text.
        if ( cmd.Enabled )
        {
          if ( !string.IsNullOrEmpty( cmd.Description ) )
            statusMessage.SendMessage( cmd.Description );
          cmd.State = CommandState.Active;
          cmd.OnResumed();
          return;
        }
        else
        {
          // A disabled command that refuses to deactivate stays on top and ends the walk.
          if ( !PopCommand( null ) )
            return;
        }
      }
      // Reached once every command has been popped. Example: with only the default on the stack,
      // terminating pops it (Idle, OnDeactivated) and starts it again here; with a null or
      // disabled default, the stack stays empty.
      ExecuteCommand( defaultCommand );
    }
    #endregion

    public void OnUserDataChanged( object userData )
    {
      // Forwards in registration order; an exception from one command propagates and the remaining
      // commands get nothing.
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnUserDataChanged( userData );
    }

    public void SuspendUIEvents()
    {
      suspendedUIEvents++;
    }
    public void ResumeUIEvents()
    {
      // Nothing here checks for zero, so each call must follow an earlier SuspendUIEvents.
      suspendedUIEvents--;
    }
    /////////////////////////////////////////////////////////////////////////////
    private bool PopCommand( ICommand activatingCommand )
    {
      // Returns true on an empty stack or after a pop, and false only when the top command vetoes
      // through CanDeactivate. activatingCommand is the incoming command, or null when
      // terminating.
      if ( queuedCommands.Count > 0 )
      {
        ICommand cmd = queuedCommands.Peek();

        if ( !cmd.CanDeactivate( activatingCommand ) )
          return false;

        // OnLeaveCommand runs while the leaving command is still on top, so ActiveCommand still
        // returns it inside the hook; the command is Idle only by the time OnDeactivated runs.
        OnLeaveCommand();

        queuedCommands.Pop();
        cmd.State = CommandState.Idle;

        cmd.OnDeactivated();
      }
      return true;
    }

    /// <summary>
    /// Runs after a push, activation and OnActivated. It does not run for Execute commands, for
    /// re-executing the top command, or when a veto aborts the switch.
    /// </summary>
    protected virtual void OnEnterCommand()
    {
    }

    /// <summary>
    /// Runs once per pop, before the pop, including each pop of a StackOne clear and each disabled
    /// command that TerminateActiveCommand skips.
    /// </summary>
    protected virtual void OnLeaveCommand()
    {
    }

    /////////////////////////////////////////////////////////////////////////////
    protected CommandManagerBase( Document document,
                                  IDataSourceManager dataSourceManager,
                                  IStatusMessage statusMessage )
    {
      // Keyboard processing starts enabled, while AllowStackDefaultCommand keeps its false
      // default.
      ProcessKeyboardEvents = true;
      Document = document;
      registeredCommands = new List<ICommand>();
      queuedCommands = new Stack<ICommand>();
      listeners = new List<ICommandListener>();
      this.statusMessage = statusMessage;

      // Both document and dataSourceManager must be non-null, since subscribing through a null
      // reference throws. dataSourceManager is used only for its two events and is not kept.
      document.SRIDChanged += Document_SRIDChanged;
      document.DocumentCreated += DocumentCreated;
      document.DocumentLoading += DocumentLoading;
      document.LoadingVectorProvider += LoadingVectorProvider;
      document.LoadedVectorProvider += LoadedVectorProvider;
      document.DocumentLoaded += DocumentLoaded;
      document.DocumentSaved += DocumentSaved;
      document.VectorLayerAdded += VectorLayerAdded;
      document.VectorLayerRemoved += VectorLayerRemoved;
      document.VectorLayerMetadataChanged += VectorLayerMetadataChanged;
      document.VectorLayerNameChanged += VectorLayerNameChanged;
      document.VectorLayerDateChanged += VectorLayerDateChanged;

      document.RasterLayerAdded += RasterLayerAdded;
      document.RasterLayerRemoved += RasterLayerRemoved;

      document.SelectedRasterLayerChanged += SelectedRasterLayerChanged;
      document.SelectedTableChanged += SelectedTableChanged;
      document.SelectedVectorLayerChanged += SelectedVectorLayerChanged;
      document.GuideLayerChanged += GuideLayerChanged;
      document.ParentLayerChanged += ParentLayerChanged;

      document.SelectionChanged += SelectionChanged;
      document.SelectionSubGeometriesChanged += SelectionSubGeometriesChanged;
      document.CreatingGeometries += CreatingGeometries;
      document.CreatedGeometries += CreatedGeometries;
      document.UpdatingGeometries += UpdatingGeometries;
      document.UpdatedGeometries += UpdatedGeometries;
      document.DeletingGeometries += DeletingGeometries;
      document.DeletedGeometries += DeletedGeometries;

      document.ClearDocumentEvent += ClearDocument;

      document.VisualizationAdded += VisualizationAdded;
      document.VisualizationRemoved += VisualizationRemoved;

      document.VisualizationLoadingSettings += Visualization_LoadingSettings;
      document.VisualizationLoadedSettings += Visualization_LoadedSettings;
      document.VisualizationNameChanged += Visualization_NameChanged;
      document.VisualizationGroupChanged += Visualization_GroupChanged;
      document.VisualizationBeginPaint += VisualizationBeginPaint;
      document.VisualizationEndPaint += VisualizationEndPaint;
      document.SelectedVisualizationChanged += SelectedVisualizationChanged;
      document.VisualizationLayerAdded += Visualization_LayerAdded;
      document.VisualizationLayerRemoved += Visualization_LayerRemoved;
      document.VisualizationLayerLayoutChanged += Visualization_LayerLayoutChanged;
      document.VisualizationLayerNameChanged += Visualization_LayerNameChanged;
      document.VisualizationLayerVisibleChanged += Visualization_LayerVisibleChanged;
      document.VisualizationLayerEnabledChanged += Visualization_LayerEnabledChanged;
      document.VisualizationLayerOpacityChanged += Visualization_LayerOpacityChanged;
      document.VisualizationSelectedElementChanged += Visualization_SelectedElementChanged;
      document.VisualizationPositionChanged += Visualization_PositionChanged;
      document.VisualizationExtensionChanging += Visualization_ExtensionChanging;
      document.VisualizationExtensionChanged += Visualization_ExtensionChanged;

      // These are plain Action delegates with no sender, so their handlers take no arguments or
      // only the layer name.
      dataSourceManager.DataSourcesChanged += DataSourcesChanged;
      dataSourceManager.QueryChanged += DataSourceQueryChanged;
    }

    /// <summary>
    /// Asks every registered command to refresh itself, in registration order.
    /// </summary>
    public void RefreshAllCommands()
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).Refresh();
    }

    /// <summary>
    /// Each handler below forwards one event to every registered command in registration order.
    /// None passes the sender on, and each unpacks arguments where the CommandBase method wants
    /// them; here that is the old and new SRID.
    /// </summary>
    private void Document_SRIDChanged( object sender, SRIDChangedEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSRIDChanged( e.FromSRID, e.ToSRID );
    }

    /// <summary>
    /// If a command registers another command from inside one of these callbacks,
    /// registeredCommands changes during the foreach and List&lt;T&gt; throws
    /// InvalidOperationException.
    /// </summary>
    private void DocumentCreated( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDocumentCreated();
    }

    private void DocumentLoading( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDocumentLoading();
    }

    private void LoadingVectorProvider( object sender, VectorProviderEventArgs e )
    {
      // Only the provider from the args is passed on.
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnLoadingVectorProvider( e.Provider );
    }

    private void LoadedVectorProvider( object sender, VectorProviderEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnLoadedVectorProvider( e.Provider );
    }

    private void DocumentLoaded( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDocumentLoaded();
    }

    private void DocumentSaved( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDocumentSaved();
    }

    private void VectorLayerAdded( object sender, VectorLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVectorLayerAdded( e );
    }

    private void VectorLayerRemoved( object sender, VectorLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVectorLayerRemoved( e );
    }

    private void VectorLayerMetadataChanged( object sender, VectorLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVectorLayerMetadataChanged( e );
    }

    private void VectorLayerNameChanged( object sender, VectorLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVectorLayerNameChanged( e );
    }

    private void VectorLayerDateChanged( object sender, VectorLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVectorLayerDateChanged( e );
    }

    private void RasterLayerAdded( object sender, RasterLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnRasterLayerAdded( e );
    }

    private void RasterLayerRemoved( object sender, RasterLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnRasterLayerRemoved( e );
    }


    private void VisualizationAdded( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationAdded( e );
    }

    private void VisualizationRemoved( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationRemoved( e );
    }

    private void VisualizationBeginPaint( object sender, LayerPainterEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationBeginPaint( e );
    }

    private void VisualizationEndPaint( object sender, LayerPainterEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationEndPaint( e );
    }

    private void SelectedVisualizationChanged( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSelectedVisualizationChanged();
    }

    private void SelectedTableChanged( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSelectedTableChanged();
    }

    private void SelectedVectorLayerChanged( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSelectedVectorLayerChanged();
    }

    private void SelectedRasterLayerChanged( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSelectedRasterLayerChanged();
    }

    private void GuideLayerChanged( object sender, EventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnGuideLayerChanged();
    }

    private void ParentLayerChanged( object sender, VectorLayerEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnParentLayerChanged( e );
    }

    private void SelectionChanged( object sender, SelectionEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSelectionChanged( e );
    }

    private void SelectionSubGeometriesChanged( object sender, SelectionSubGeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnSelectionSubGeometriesChanged( e );
    }

    private void DataSourcesChanged()
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDataSourcesChanged();
    }

    /// <summary>
    /// The layer name that QueryChanged was raised with is passed on unchanged.
    /// </summary>
    private void DataSourceQueryChanged( string layerName )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDataSourceQueryChanged( layerName );
    }

    /// <summary>
    /// The six geometry handlers differ only in the CommandBase method they call; each passes its
    /// GeometriesEventArgs through unchanged.
    /// </summary>
    private void CreatingGeometries( object sender, GeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnCreatingGeometries( e );
    }

    private void CreatedGeometries( object sender, GeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnCreatedGeometries( e );
    }

    private void UpdatingGeometries( object sender, GeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnUpdatingGeometries( e );
    }

    private void UpdatedGeometries( object sender, GeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnUpdatedGeometries( e );
    }

    private void DeletingGeometries( object sender, GeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDeletingGeometries( e );
    }

    private void DeletedGeometries( object sender, GeometriesEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnDeletedGeometries( e );
    }

    private void ClearDocument( object sender, EventArgs e )
    {
      // The command stack is left as it is; clearing the document only notifies the commands.
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnClearDocument();
    }

    private void Visualization_NameChanged( object sender, VisualizationEventArgs e )
    {
      // The name, group, layout, selected-element and settings handlers pass only e.Visualization,
      // while the layer-level handlers pass the whole VisualElementEventArgs.
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationNameChanged( e.Visualization );
    }

    private void Visualization_GroupChanged( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationGroupChanged( e.Visualization );
    }

    private void Visualization_LayerAdded( object sender, VisualElementEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerAdded( e );
    }

    private void Visualization_LayerRemoved( object sender, VisualElementEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerRemoved( e );
    }

    private void Visualization_LayerLayoutChanged( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerLayoutChanged( e.Visualization );
    }

    private void Visualization_LayerNameChanged( object sender, VisualElementEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerNameChanged( e );
    }

    private void Visualization_LayerVisibleChanged( object sender, VisualElementEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerVisibleChanged( e );
    }

    private void Visualization_LayerEnabledChanged( object sender, VisualElementEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerEnabledChanged( e );
    }

    private void Visualization_LayerOpacityChanged( object sender, VisualElementEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLayerOpacityChanged( e );
    }

    private void Visualization_SelectedElementChanged( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationSelectedElementChanged( e.Visualization );
    }

    private void Visualization_LoadingSettings( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLoadingSettings( e.Visualization );
    }

    private void Visualization_LoadedSettings( object sender, VisualizationEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationLoadedSettings( e.Visualization );
    }

    private void Visualization_PositionChanged( object sender, VisualizationPositionChangedEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationPositionChanged( e );
    }

    private void Visualization_ExtensionChanging( object sender, VisualizationExtensionChangeEventArgs e )
    {
      // ExtensionChanging and ExtensionChanged share one args type but reach separate CommandBase
      // methods.
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationExtensionChanging( e );
    }

    private void Visualization_ExtensionChanged( object sender, VisualizationExtensionChangeEventArgs e )
    {
      foreach ( var cmd in registeredCommands )
        ((CommandBase)cmd).OnVisualizationExtensionChanged( e );
    }
  }
}
