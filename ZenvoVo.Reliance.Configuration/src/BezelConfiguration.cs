using ZenvoVo.Core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZenvoVo.Reliance.Configuration
{
    /// <summary>
    /// The printer states the bezel light shows.
    /// </summary>
    public enum BezelModes : byte
    {
        [Description("Printer Idle")]
        Idle = 0,
        [Description("Printing")]
        Printing = 1,
        [Description("Ticket Presented")]
        Presented = 2,
    }

    /// <summary>
    /// How the bezel light looks in one printer state: its brightness (duty cycle, 0 to 100) and
    /// how fast it blinks (flash interval in milliseconds, 0 for steady).
    /// </summary>
    public class BezelConfiguration : IParseable
    {
        public BezelModes BezelMode { get; set; }
        public byte DutyCycle { get; set; }
        public uint FlashInterval { get; set; }

        /// <summary>
        /// Steady when idle, a fast blink while printing, a slow blink while a ticket waits.
        /// </summary>
        public static IList<BezelConfiguration> GetDefaults()
        {
            return new List<BezelConfiguration>
            {
                new() { BezelMode = BezelModes.Idle, DutyCycle = 100, FlashInterval = 0 },
                new() { BezelMode = BezelModes.Printing, DutyCycle = 100, FlashInterval = 250 },
                new() { BezelMode = BezelModes.Presented, DutyCycle = 100, FlashInterval = 500 },
            };
        }

        public byte[] Serialize()
        {
            // Mode byte, duty cycle byte, then the interval as four big-endian bytes.
            return new[] { (byte)BezelMode, DutyCycle, (byte)(FlashInterval >> 24), (byte)(FlashInterval >> 16), (byte)(FlashInterval >> 8), (byte)FlashInterval };
        }

        /// <summary>
        /// Reads a reply of duty cycle and interval; the mode is the one that was asked for.
        /// </summary>
        internal class BezelConfigurationParser : BaseModelParser<BezelConfiguration>
        {
            public override BezelConfiguration Parse(byte[] data)
            {
                if (data is null || data.Length != 5)
                    return null;

                return new BezelConfiguration { DutyCycle = data[0], FlashInterval = data.Skip(1).ToArray().BigEndianToUint() };
            }
        }
    }
}
