using System;

namespace ZenvoVo.Core.Transport
{
    /// <summary>
    /// The link to a device: sends one command packet and returns the device's reply packet.
    /// Throws IOException or TimeoutException when the device does not answer.
    /// </summary>
    public interface ITransport : IDisposable
    {
        IPacket SendCommand(params byte[] command);
    }
}
