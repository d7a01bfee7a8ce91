/*
 * Fills in one SerialConfiguration step by step: each setter stores its value and returns the
 * builder for chaining, and Build hands back that same object.
 */
namespace ZenvoVo.Reliance.Configuration
{
    public class SerialConfigurationBuilder
    {
        /// <summary>
        /// Build returns this instance rather than a copy, so a setter called after Build changes
        /// the object already returned, and a second Build gives the same object.
        /// </summary>
        private readonly SerialConfiguration _config = new();

        public SerialConfigurationBuilder SetBaudRate(int baud)
        {
            _config.BaudRate = baud;
            return this;
        }

        public SerialConfigurationBuilder SetDataBits(byte databits)
        {
            _config.Databits = databits;
            return this;
        }

        public SerialConfigurationBuilder SetParity(SerialParity parity)
        {
            _config.Parity = parity;
            return this;
        }

        public SerialConfigurationBuilder SetStopBits(SerialStopbits stopbits)
        {
            _config.Stopbits = stopbits;
            return this;
        }

        public SerialConfigurationBuilder SetFlowControl(SerialHandshake handshake)
        {
            _config.Handshake = handshake;
            return this;
        }

        public SerialConfiguration Build()
        {
            return _config;
        }
    }
}
