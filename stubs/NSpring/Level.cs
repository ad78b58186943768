// Stand-in for NSpring.Logging.Level (NSpring logging library, not served).
namespace NSpring.Logging
{
    /// <summary>Importance of a log entry; its name is what the {ln} token writes.</summary>
    public enum Level
    {
        None,
        Debug,
        Verbose,
        Config,
        Info,
        Warning,
        Exception
    }
}
