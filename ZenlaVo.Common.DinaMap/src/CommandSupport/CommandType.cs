namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  /// <summary>
  /// Observer is never run; Execute runs once; StackMany stacks over others; StackOne clears the
  /// stack first; OneAction stacks as StackMany and ends after its first click on the map.
  /// </summary>
  public enum CommandType
  {
    Observer,
    Execute,
    StackMany,
    StackOne,
    OneAction,
    // The names the commands give these same kinds.
    Normal = Observer, General = Observer, Hover = Observer, Unspecified = Observer,
    Toolbar = Execute,
    Capture = StackMany, Dialog = StackMany, DontClear = StackMany, Edition = StackMany,
    NeedsSelection = StackMany, ViewWithMouse = StackMany,
    GeometricEdition = StackOne
  }
}
