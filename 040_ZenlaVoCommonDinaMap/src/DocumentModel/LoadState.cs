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
    Painting
  }
}
