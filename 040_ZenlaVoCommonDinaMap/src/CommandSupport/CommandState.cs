namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  /// <summary>
  /// Idle when off the stack, Active on top, Interrupted when below the top.
  /// </summary>
  public enum CommandState
  {
    Idle,
    Active,
    Interrupted
  }
}
