/*
 * Checks each configurable on its own, without a printer: the command bytes its Getter and Setter
 * build, and how ReadGetResponse turns a reply packet into a value. Replies are made directly as
 * ACK packets carrying data or as a bare NAK. What a refusal yields differs by type and is pinned
 * down for each: zero or false, null, the DefaultValue instance, or the value the configurable
 * already holds.
 */
using System.Linq;
using System.Text;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;

namespace ZenvoVo.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// A single NAK packet with no data, shared as the refusal reply in every test.
        /// </summary>
        private static readonly IPacket Nak = new Packet(PacketTypes.NAK);

        /// <summary>
        /// Makes an ACK packet whose data is the given bytes, so Ack() with no bytes gives an empty
        /// reply.
        /// </summary>
        private static IPacket Ack(params byte[] data) => new Packet(PacketTypes.ACK, data);

        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        [Fact]
        public void CustomCpiCommandsAndReplies()
        {
            var cpi = new CustomCpiConfigurable { Value = 17 };

            Assert.Equal(new byte[] { 0x82, 0x0c }, cpi.Getter);
            // The setter appends the value byte 17 to a command pair that differs from the
            // getter's only in its second byte.
            Assert.Equal(new byte[] { 0x82, 0x0b, 17 }, cpi.Setter);
            Assert.Equal(9, cpi.ReadGetResponse(Ack(9)));
            // A NAK reads as 0, not as the 17 the configurable holds.
            Assert.Equal(0, cpi.ReadGetResponse(Nak));
        }

        [Fact]
        public void ProtectedModeCommandsAndReplies()
        {
            var mode = new ProtectedModeConfigurable { Value = true };

            Assert.Equal(new byte[] { 0x91, 0x1c }, mode.Getter);
            Assert.Equal(new byte[] { 0x91, 0x1b, 1 }, mode.Setter);
            Assert.True(mode.ReadGetResponse(Ack(1)));
            Assert.False(mode.ReadGetResponse(Nak));
        }

        [Fact]
        public void SentryTimestampKeepsItsValueOnNonAck()
        {
            var stamp = new SentryTimestampEnabledConfigurable { Value = true };

            Assert.Equal(new byte[] { 0xAC }, stamp.Getter);
            Assert.Equal(new byte[] { 0xAD, 1 }, stamp.Setter);
            // Unlike CPI and protected mode, a NAK or a null reply keeps the held value true. Only
            // an ACK replaces it, and an empty ACK reads as false.
            Assert.True(stamp.ReadGetResponse(Nak));
            Assert.True(stamp.ReadGetResponse(null));
            Assert.False(stamp.ReadGetResponse(Ack(0)));
            Assert.False(stamp.ReadGetResponse(Ack()));
        }

        [Fact]
        public void DisableKeywordCommandsAndReplies()
        {
            var keyword = new DisableKeywordConfigurable
            {
                Value = new DisableKeywordConfiguration { Index = 2, Keyword = new Field { Value = "VOID" } }
            };

            Assert.Equal(new byte[] { 0xB2, 2 }, keyword.Getter);
            // The setter sends the index, then the keyword length (4), then the ASCII bytes of the
            // keyword.
            Assert.Equal(new byte[] { 0xB3, 2, 4 }.Concat(Ascii("VOID")), keyword.Setter);
            // The trailing NULs in the reply are dropped from the keyword.
            Assert.Equal("VOID", keyword.ReadGetResponse(Ack(Ascii("VOID\0\0"))).Keyword.Value);
            // A NAK gives null rather than an empty configuration.
            Assert.Null(keyword.ReadGetResponse(Nak));
        }

        [Fact]
        public void StitoFieldSendsDateTimeAsOneByteAndParsesItBack()
        {
            var field = new StitoFieldConfigurable
            {
                Value = new StitoFieldConfiguration { TemplateIndex = 1, FieldIndex = 3, Keyword = new Field { Value = "<date-time>" } }
            };

            Assert.Equal(new byte[] { 0xB6, 1, 3 }, field.Getter);
            // The <date-time> token goes out as length 1 and the single byte 0x0F rather than as
            // its text, and a reply of that byte parses back to the token.
            Assert.Equal(new byte[] { 0xB7, 1, 3, 1, 0x0F }, field.Setter);
            Assert.Equal("<date-time>", field.ReadGetResponse(Ack(0x0F)).Keyword.Value);
            // A text reply loses both its trailing space and its NUL.
            Assert.Equal("AMOUNT", field.ReadGetResponse(Ack(Ascii("AMOUNT \0"))).Keyword.Value);
            Assert.Null(field.ReadGetResponse(Nak));
        }

        [Fact]
        public void StitoGlobalCommandsAndReplies()
        {
            var global = new StitoGlobalConfigurable { Value = new GlobalStitoSettings { EnableParsing = true, CaseSensitive = false } };

            Assert.Equal(new byte[] { 0xB0 }, global.Getter);
            // EnableParsing is sent first and CaseSensitive second. The reply uses the same order,
            // so Ack(0, 1) reads as parsing off and case-sensitive.
            Assert.Equal(new byte[] { 0xB1, 1, 0 }, global.Setter);
            var read = global.ReadGetResponse(Ack(0, 1));
            Assert.False(read.EnableParsing);
            Assert.True(read.CaseSensitive);
            // A NAK returns the DefaultValue object itself, which is checked by reference.
            Assert.Same(global.DefaultValue, global.ReadGetResponse(Nak));
        }

        [Fact]
        public void StitoTemplateSanitizesBeforeSendingAndParsesReply()
        {
            var template = new StitoTemplateConfigurable
            {
                Value = new StitoTemplateConfiguration { Index = 1, Enabled = true, Keyword = new Field { Value = "TI\u0001CKET" } }
            };

            Assert.Equal(new byte[] { 0xB4, 1 }, template.Getter);
            // The keyword is sanitized before sending: the control character is dropped, leaving
            // TICKET with length 6.
            Assert.Equal(new byte[] { 0xB5, 1, 1, 6 }.Concat(Ascii("TICKET")), template.Setter);
            // Changing the keyword on the held value changes the next Setter, so the command is
            // built each time Setter is read.
            template.Value.Keyword.Value = "<date-time>";
            Assert.Equal(new byte[] { 0xB5, 1, 1, 1, 0x0F }, template.Setter);
            // The reply is the enabled byte followed by the keyword text.
            var read = template.ReadGetResponse(Ack(new byte[] { 1 }.Concat(Ascii("TICKET")).ToArray()));
            Assert.True(read.Enabled);
            Assert.Equal("TICKET", read.Keyword.Value);
            Assert.Same(template.DefaultValue, template.ReadGetResponse(Nak));
        }

        [Fact]
        public void FieldSanitizeKeepsPrintableAscii()
        {
            // 0x00, 0x1F and 0x7F lie outside printable ASCII and are dropped, while 0x41, 0x7E
            // and the space 0x20 stay, giving "A~ ".
            var field = new Field { RawData = new byte[] { 0x00, 0x41, 0x1F, 0x7E, 0x7F, 0x20 } };

            field.Sanitize();

            Assert.Equal("A~ ", field.Value);
        }
    }
}
