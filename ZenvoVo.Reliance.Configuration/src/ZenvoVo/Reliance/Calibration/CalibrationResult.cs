using System;
using ZenvoVo.Core;

namespace ZenvoVo.Reliance.Calibration
{
    /// <summary>
    /// The result of the printer's last sensor calibration.
    /// </summary>
    public class CalibrationResult
    {
        /// <summary>
        /// When the calibration ran, by the printer's clock.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Reads the calibration time: year (two bytes, most significant first), month, day, hour,
        /// minute, second.
        /// </summary>
        internal class CalibrationResultParser : BaseModelParser<CalibrationResult>
        {
            public override CalibrationResult Parse(byte[] data)
            {
                if (data is null || data.Length != 7)
                    return null;

                return new CalibrationResult { Timestamp = new DateTime((data[0] << 8) | data[1], data[2], data[3], data[4], data[5], data[6]) };
            }
        }
    }
}
