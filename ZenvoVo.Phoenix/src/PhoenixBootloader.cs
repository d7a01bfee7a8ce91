namespace ZenvoVo.Phoenix
{
    using Flashing;
    using IO.SerialDevice;
    using Core;
    using Core.Logging;
    using System.IO;
    using System;
    using Core.Transport;
    using Internal;

    /// <summary>
    ///     Defines an instance of the Phoenix bootloader proxy.
    /// </summary>
    public class PhoenixBootloader : PhoenixPrinter, IBootloaderProvider
    {
        /// <summary>
        ///     Defines the log instance for the PhoenixPrinter class.
        /// </summary>
        private static readonly ILog Log = LogProvider.For<PhoenixPrinter>();

        /// <summary>
        ///     Creates an instance of the PhoenixBootloader class.
        /// </summary>
        /// <param name="serialPort">The serial port the printer is connected to.</param>
        public PhoenixBootloader(string serialPort) : base(serialPort, 19200)
        {
            // An empty port leaves the base class's device untouched, so the bootloader packet
            // device is never created.
            if (string.IsNullOrEmpty(serialPort))
            {
                return;
            }

            // The base device is stopped before being replaced, then reopened on the same port at
            // 19200 with the bootloader packet format.
            SerialDevice.Stop();

            SerialDevice = new PTILegacyDevice<PhoenixBootloaderPacket>(MakeBuilder(SerialDevice.PortName, 19200)) { DoNotClosePort = true };
            SerialDevice.Start();
        }

        /// <summary>
        /// Gets whether or not the proxy is ready for communication.
        /// </summary>
        public bool IsReady => SerialDevice?.IsConnected ?? false;

        /// <summary>
        ///     Used to query the bootloader for firmware information. NOT SUPPORTED ON THE BOOTLOADER.
        /// </summary>
        /// <returns>
        ///     The firmware information. Most of the data structure will be left blank since the bootloader only returns the
        ///     revlev.
        /// </returns>
        public override FirmwareInformation ReadFirmwareInfo()
        {
            // The bootloader reports only its revlev, so every other field is reset to none or
            // empty.
            LastQuerySummary.DipSwitchState = DipSwitches.None;
            LastQuerySummary.NonFatalErrors = NonFatalErrors.None;
            LastQuerySummary.FatalErrors = FatalErrors.None;
            LastQuerySummary.EscPosReg = ControlReg.None;
            LastQuerySummary.BuildErrorString();
            LastQuerySummary.RevLev = this.GetRevlev();
            LastQuerySummary.SerialNumber = string.Empty;
            LastQuerySummary.Model = PhoenixModels.Bootloader;
            LastQuerySummary.Summary = $"Phoenix {LastQuerySummary.Model.GetEnumName()} {LastQuerySummary.RevLev}";

            return LastQuerySummary;
        }

        public override Revlev GetRevlev()
        {
            IPacket response = SerialDevice.SendCommand((byte)Command.BREv);
            int revlev = 0;

            // Anything but a 2-byte reply is logged and the revlev stays 0.
            if (response.Count != 2)
            {
                Log.InfoFormat("Failed to query bootloader revlev: {0}", response.GetPacketType().GetEnumName());
            }
            else
            {
                // The two bytes are big-endian, so a reply of 0x01 0x02 gives 258.
                revlev = response.GetBytes().BigEndianToInt();
            }

            return new Revlev(revlev, 0);
        }

        /// <summary>
        /// Commands the bootloader to launch the printer app.
        /// </summary>
        public void BootApp()
        {
            SerialDevice.SendCommand((byte)Command.BAppLaunch);
        }

        public uint GetChecksum()
        {
            var response = this.SerialDevice.SendCommand((byte)Command.BRCCRC);
            // A reply that is not 2 bytes returns 0, which cannot be told apart from a real
            // checksum of 0.
            if (response.Count == 2)
            {
                return response.GetBytes().BigEndianToUint();
            }

            return 0;
        }

        /// <summary>
        ///     Used to flash firmware to the printer.
        /// </summary>
        /// <param name="path">The file path to the firmware binary to flash.</param>
        /// <param name="reporter">The realtime firmware flashing feedback reporter.</param>
        /// <returns>The success of the flash.</returns>
        public override ReturnCode FlashUpdate(string path, IProgressMonitor reporter)
        {
            if (!File.Exists(path))
            {
                return ReturnCode.NoSuchFile;
            }

            var firmware = BinaryFile.From(path);
            return this.FlashUpdate(firmware.GetData(), string.Empty, reporter);
        }

        /// <summary>
        ///     Used to flash firmware to the printer.
        /// </summary>
        /// <param name="bytes">The file to flash from bytes.</param>
        /// <param name="firmwareName">(not used by the Phoenix) The named firmware to flash.</param>
        /// <param name="reporter">The realtime firmware flashing feedback reporter.</param>
        /// <returns>The success of the flash.</returns>
        public override ReturnCode FlashUpdate(byte[] bytes, string firmwareName, IProgressMonitor reporter)
        {
            // With no earlier query, the model defaults to Bootloader before the flasher is
            // created.
            if (LastQuerySummary.Model == PhoenixModels.Unknown)
            {
                LastQuerySummary.Model = PhoenixModels.Bootloader;
            }

            try
            {
                // IsLocked stays set for the whole flash and is cleared in finally on success,
                // failure or exception.
                this.IsLocked = true;
                var flasher = new PhoenixFlasher(LastQuerySummary.Model, this)
                {
                    SerialDevice = SerialDevice,
                    Monitor = reporter,
                    FileToFlash = BinaryFile.From(bytes)
                };

                // Blocks on the asynchronous update; any exception, including one wrapped by
                // Result, is logged and mapped to Fail.
                return flasher.UpdateAsync().Result;
            }
            catch (Exception ex)
            {
                Log.FatalFormat("Failed to complete flash update: {0}", ex.Message);
                return ReturnCode.Fail;
            }
            finally
            {
                this.IsLocked = false;
            }
        }

        public PhoenixBootloader GetBootloader(string portName)
        {
            return this;
        }
    }
}
