namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  /// <summary>
  /// Observer is never run; Execute runs once; StackMany stacks over others; StackOne clears the
  /// stack first.
  /// </summary>
  public enum CommandType
  {
    Observer,
    Execute,
    StackMany,
    StackOne
  }
}
