using System;
using System.ComponentModel;
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Reliance
{
    /// <summary>
    /// Several errors can be set at once, e.g. 5 is PaperJam with HeadOverTemp.
    /// </summary>
    [Flags]
    public enum ErrorStatuses : uint
    {
        None = 0,
        [Description("Paper Jam")]
        PaperJam = 1,
        [Description("Cutter Error")]
        CutterError = 2,
        [Description("Head Over Temperature")]
        HeadOverTemp = 4,
        [Description("Head Voltage Error")]
        HeadVoltage = 8,
        [Description("Platen Open")]
        PlatenOpen = 16,
        [Description("Flash Error")]
        FlashError = 32,
    }

    /// <summary>
    /// Which paper sensors see paper; Note is the paper supply itself.
    /// </summary>
    [Flags]
    public enum SensorStatuses : byte
    {
        None = 0,
        Note = 1,
        Path = 2,
        Presenter = 4,
        Notch = 8,
        Arm = 16,
    }

    public enum TicketStatuses : byte
    {
        [Description("No Ticket")]
        Idle = 0,
        [Description("Ticket Presented")]
        Presented = 1,
    }

    /// <summary>
    /// A status report of the printer: its errors, its sensors and the raw sensor readings.
    /// </summary>
    public class Status : IParseable
    {
        public ErrorStatuses PrinterErrors { get; set; }
        public SensorStatuses SensorStatus { get; set; }
        public TicketStatuses TicketStatus { get; set; }

        /// <summary>
        /// Print head supply in volts.
        /// </summary>
        public float HeadVoltage { get; set; }

        /// <summary>
        /// Print head temperature in degrees Celsius.
        /// </summary>
        public float HeadTemp { get; set; }

        /// <summary>
        /// Raw ADC readings of the paper sensors.
        /// </summary>
        public int PresenterRaw { get; set; }
        public int PathRaw { get; set; }
        public int PaperRaw { get; set; }
        public int NotchRaw { get; set; }
        public int ArmRaw { get; set; }

        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Nineteen bytes in all, little-endian: 4 for errors, 1 each for sensor and
                // ticket, 2 for voltage, 1 for temperature, 2 for each of five raw readings. The
                // parser reads them in this order.
                writer.Write((uint)PrinterErrors);
                writer.Write((byte)SensorStatus);
                writer.Write((byte)TicketStatus);
                // Volts go out as millivolts, e.g. 24.5 V becomes 24500.
                writer.Write((ushort)Math.Round(HeadVoltage * 1000));
                // Whole signed degrees; Math.Round rounds halves to even, so 36.6 becomes 37 and
                // 36.5 becomes 36.
                writer.Write((sbyte)Math.Round(HeadTemp));
                foreach (var raw in new[] { PresenterRaw, PathRaw, PaperRaw, NotchRaw, ArmRaw })
                    writer.Write((ushort)raw);

                return stream.ToArray();
            }
        }

        internal class StatusParser : BaseModelParser<Status>
        {
            public override Status Parse(byte[] data)
            {
                // Any length but 19 gives null.
                if (data is null || data.Length != 19)
                    return null;

                using (var stream = new MemoryStream(data))
                using (var reader = new BinaryReader(stream))
                    return new Status
                    {
                        PrinterErrors = (ErrorStatuses)reader.ReadUInt32(),
                        SensorStatus = (SensorStatuses)reader.ReadByte(),
                        TicketStatus = (TicketStatuses)reader.ReadByte(),
                        HeadVoltage = reader.ReadUInt16() / 1000f,
                        HeadTemp = reader.ReadSByte(),
                        PresenterRaw = reader.ReadUInt16(),
                        PathRaw = reader.ReadUInt16(),
                        PaperRaw = reader.ReadUInt16(),
                        NotchRaw = reader.ReadUInt16(),
                        ArmRaw = reader.ReadUInt16(),
                    };
            }
        }
    }
}
