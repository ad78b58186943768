namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  /// <summary>
  /// Idle when off the stack, Active on top, Interrupted when below the top. Suspended is the
  /// name the commands give Idle: a command off the stack, finished or cancelled.
  /// </summary>
  public enum CommandState
  {
    Idle,
    Active,
    Interrupted,
    Suspended = Idle
  }
}
