namespace Bratetia.SimpleControls
{
    /// <summary>
    /// Button (control) state (normal, hot, dropdown).
    /// </summary>
    public enum State
    {
        /// <summary>Button (control) state normal.</summary>
        Normal,
        /// <summary>Button (control) state hot (highlighted).</summary>
        Hot,
        /// <summary>Button (control) state dropdown.</summary>
        DropDown
    }
}
