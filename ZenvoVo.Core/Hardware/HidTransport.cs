using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HidSharp;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Core.Hardware
{
    /// <summary>
    /// Talks to a USB HID device. A command goes out as its length (two bytes, most significant
    /// first) and its bytes, split over as many output reports as it needs; the reply comes back
    /// as its packet type, its length and its data, over as many input reports.
    /// </summary>
    public class HidTransport : ITransport
    {
        private readonly HidStream _stream;
        private readonly int _outputLength;

        /// <summary>
        /// Opens the first device with these ids; throws IOException when none is attached.
        /// </summary>
        public HidTransport(int vendorId, int productId, int timeoutMs = 2000)
        {
            var device = DeviceList.Local.GetHidDeviceOrNull(vendorId, productId)
                ?? throw new IOException($"No USB device {vendorId:X4}:{productId:X4} attached");

            if (!device.TryOpen(out _stream))
                throw new IOException($"USB device {vendorId:X4}:{productId:X4} could not be opened");

            _stream.ReadTimeout = timeoutMs;
            _stream.WriteTimeout = timeoutMs;
            _outputLength = device.GetMaxOutputReportLength();
        }

        public IPacket SendCommand(params byte[] command)
        {
            var frame = new[] { (byte)(command.Length >> 8), (byte)command.Length }.Concat(command).ToArray();
            // Each report starts with report id 0.
            for (var offset = 0; offset < frame.Length; offset += _outputLength - 1)
            {
                var report = new byte[_outputLength];
                Array.Copy(frame, offset, report, 1, Math.Min(_outputLength - 1, frame.Length - offset));
                _stream.Write(report);
            }

            var reply = new List<byte>();
            int? expected = null;
            while (expected == null || reply.Count < expected + 3)
            {
                reply.AddRange(_stream.Read().Skip(1));
                expected ??= reply.Count >= 3 ? (reply[1] << 8) | reply[2] : null;
            }

            return new Packet((PacketTypes)reply[0], reply.Skip(3).Take(expected.Value).ToArray());
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
