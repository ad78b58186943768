using System.Threading;

using DotSpatial.Positioning;

namespace ZenlaVo.Common.DinaMap.WinForms.GPS
{
    /// <summary>
    /// Another custom emulator.
    /// </summary>
    public class CustomEmulator : NmeaEmulator
    {
        public const string EmulatorName = "ZenlaVo.GPS.Emulator";

        /// <summary>
        /// Creates a new custom emulator named "ZenlaVo.GPS.Emulator".
        /// </summary>
        public CustomEmulator() : base(EmulatorName)
        {
            // No fix mode is reported until a real fix is known.
            this.FixMode = DotSpatial.Positioning.FixMode.Unknown;
        }

        /// <summary>
        /// Writes a GPS sentence every 300ms .
        /// </summary>
        protected override void OnEmulation()
        {
            // Builds an RMC sentence from the emulator's current time, fix state, position, speed
            // and bearing.
            GprmcSentence cmd = new GprmcSentence(this.UtcDateTime,
                this.IsFixed,
                this.CurrentPosition,
                this.Speed,
                this.Bearing,
                Longitude.Empty);
            base.WriteSentenceToClient(cmd);
            // Blocks this thread so sentences go out about 300 ms apart, plus the time taken to
            // write them.
            Thread.Sleep(300);
        }
    }
}
