namespace ZenlaVo.Common.DinaMap.CommandSupport
{
  /// <summary>
  /// Idle when off the stack, Active on top, Interrupted when below the top. Suspended and the
  /// names after it are the names the commands give Idle: a command off the stack, not yet
  /// started, finished or cancelled.
  /// </summary>
  public enum CommandState
  {
    Idle,
    Active,
    Interrupted,
    Suspended = Idle,
    Created = Idle, Inactive = Idle, NoActive = Idle, None = Idle, Off = Idle
  }
}
