namespace ZenvoVo.Phoenix
{
    using Core;

    /// <summary>
    ///     Used to hold the paper sensor mV levels.
    /// </summary>
    public struct PaperSensorLevels : IParseable
    {
        /// <summary>
        ///     Gets or sets the no paper sensor detection level from 0mV to 2.5V in 25mV steps.
        /// </summary>
        public byte NoPaper { get; set; }

        /// <summary>
        ///     Gets or sets the low paper sensor detection level from 0mV to 2.5V in 25mV steps.
        /// </summary>
        public byte LowPaper { get; set; }

        /// <summary>
        ///     Serializes the paper sensor levels to bytes for storage on the printer.
        /// </summary>
        /// <returns>A serialized byte array ready to store on the printer.</returns>
        public byte[] Serialize()
        {
            return new byte[] { this.NoPaper, this.LowPaper };
        }
    }

    internal class PaperSensorLevelsParser : BaseModelParser<PaperSensorLevels>
    {
        public override PaperSensorLevels Parse(byte[] data)
        {
            // Any length other than exactly 2 yields a default struct with both levels 0 rather
            // than null.
            if (data == null || data.Length != 2)
            {
                return default(PaperSensorLevels);
            }

            // Byte order matches Serialize: NoPaper first, LowPaper second.
            return new PaperSensorLevels { NoPaper = data[0], LowPaper = data[1] };
        }
    }
}
