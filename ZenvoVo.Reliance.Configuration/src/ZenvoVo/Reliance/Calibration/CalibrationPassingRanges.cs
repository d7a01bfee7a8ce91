/*
 * Stores three minimum and maximum limit pairs, for brake tachs, load tachs and speed, as a
 * mutable value type whose properties pass values straight through.
 */
namespace ZenvoVo.Reliance.Calibration
{
    /// <summary>
    /// A default instance has every limit at zero, and assigning it copies all six values.
    /// </summary>
    public struct CalibrationPassingRanges
    {
        byte _PresenterBrakeTachsMin;
        byte _PresenterBrakeTachsMax;
        byte _PresenterLoadTachsMin;
        byte _PresenterLoadTachsMax;
        /// <summary>
        /// Speed limits span 0 to 65535, while tach limits span 0 to 255.
        /// </summary>
        ushort _PresenterSpeedMin, _PresenterSpeedMax;

        public byte PresenterBrakeTachsMin { get => this._PresenterBrakeTachsMin; set => this._PresenterBrakeTachsMin = value; }
        public byte PresenterBrakeTachsMax { get => this._PresenterBrakeTachsMax; set => this._PresenterBrakeTachsMax = value; }
        public byte PresenterLoadTachsMin { get => this._PresenterLoadTachsMin; set => this._PresenterLoadTachsMin = value; }
        public byte PresenterLoadTachsMax { get => this._PresenterLoadTachsMax; set => this._PresenterLoadTachsMax = value; }
        public ushort PresenterSpeedMin { get => this._PresenterSpeedMin; set => this._PresenterSpeedMin = value; }
        public ushort PresenterSpeedMax { get => this._PresenterSpeedMax; set => this._PresenterSpeedMax = value; }
    }
}
