namespace Bratetia.SimpleControls
{
    /// <summary>
    /// Custom border style (None, FixedSingle, Hot).
    /// </summary>
    public enum CustomBorderStyle
    {
        /// <summary>
        /// No border.
        /// </summary>
        None,
        /// <summary>
        /// Normal(fixed single) border.
        /// </summary>
        FixedSingle,
        /// <summary>
        /// Hot (highlighted) border. Intention - focused control.
        /// </summary>
        Hot
    }
}
