namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  /// <summary>
  /// Stages of a load, with Painting for the draw phase.
  /// </summary>
  public enum LoadState
  {
    Starting,
    Loading,
    Completed,
    Stopped,
    Error,
    Painting,
    // A layer the server does not serve: nothing was loaded, which is not a failed load.
    NotLoaded,
    Pending = Starting,
    RetrievingData = Loading,
    Ready = Completed,
    DONE = Completed
  }
}
