/*
 * Checks the byte layouts of the multiline parsing settings and the paper sensor levels. A config
 * is built and serialized, replies are parsed back through the parser factory, and bad keys are
 * rejected. Keys sit in zero-padded 16-byte ASCII slots after a one-byte flag.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Phoenix;

namespace ZenvoVo.Tests
{
    public class PhoenixTests
    {
        /// <summary>
        /// Copies the ASCII bytes of s to the front of a zeroed buffer, so "START" gives five
        /// letters and then eleven zero bytes.
        /// </summary>
        private static byte[] Padded(string s, int length = 16)
        {
            var buffer = new byte[length];
            Encoding.ASCII.GetBytes(s).CopyTo(buffer, 0);
            return buffer;
        }

        [Fact]
        public void MultilineSerializeLaysOutFlagPreParseAndDuplicateKeys()
        {
            var config = new MultilineParsingConfig(true, "START", "{{FF}}");

            var data = config.Serialize();

            // The expected reply is 33 bytes: flag byte 1, then the pre-parse key slot, then the
            // first duplicate key slot.
            Assert.Equal(new byte[] { 1 }.Concat(Padded("START")).Concat(Padded("{{FF}}")).ToArray(), data);
        }

        [Fact]
        public void MultilineExtendedConfigPutsKeysTwoToFourInSixteenByteSlots()
        {
            var config = new MultilineParsingConfig(false, null, "A", "K2", null, "K4");

            var data = config.SerializeExtendedConfig();

            // There is one 16-byte slot for each of keys two to four; the null third key leaves
            // its middle slot all zeros.
            Assert.Equal(48, data.Length);
            Assert.Equal(Padded("K2"), data.Take(16));
            Assert.All(data.Skip(16).Take(16), b => Assert.Equal(0, b));
            Assert.Equal(Padded("K4"), data.Skip(32));
        }

        [Fact]
        public void MultilineParserHandlesShortBaseAndExtendedReplies()
        {
            var parser = ParserFactory.Instance.Create<MultilineParsingConfig>();
            var baseData = new byte[] { 1 }.Concat(Padded("PRE")).Concat(Padded("DUP")).ToArray();
            var extended = baseData.Concat(Padded("K2")).Concat(Padded("K3")).Concat(Padded("K4")).ToArray();

            // 32 bytes is one short of the 33-byte base layout, so the parser returns null rather
            // than a partial config.
            Assert.Null(parser.Parse(baseData.Take(32).ToArray()));

            // This is 33 base bytes plus 47 zero bytes, one short of the 81-byte extended reply;
            // the base keys are read and DuplicateKey2 stays null.
            var plain = parser.Parse(baseData.Concat(new byte[47]).ToArray());
            Assert.True(plain.PreParsingEnabled);
            Assert.Equal("PRE", plain.PreParsingKey);
            Assert.Equal("DUP", plain.DuplicateKey1);
            Assert.Null(plain.DuplicateKey2);

            var full = parser.Parse(extended);
            Assert.Equal(new[] { "K2", "K3", "K4" }, new[] { full.DuplicateKey2, full.DuplicateKey3, full.DuplicateKey4 });
        }

        [Theory]
        [InlineData("k\u00e9y")]
        [InlineData("seventeen-chars!!")]
        public void MultilineRejectsNonAsciiOrLongKeys(string key)
        {
            // "kéy" holds a non-ASCII letter, and the other key has 17 characters, one more than a
            // slot holds. Both the duplicate key and the pre-parse key are checked.
            Assert.Throws<ArgumentException>(() => new MultilineParsingConfig(false, null, key));
            Assert.Throws<ArgumentException>(() => new MultilineParsingConfig(true, key, "A"));
        }

        [Fact]
        public void PaperSensorLevelsRoundTripAndWrongLengthGivesDefault()
        {
            var parser = ParserFactory.Instance.Create<PaperSensorLevels>();
            var levels = new PaperSensorLevels { NoPaper = 12, LowPaper = 40 };

            Assert.Equal(levels, parser.Parse(levels.Serialize()));
            // A three-byte reply has the wrong length, so the parser yields the default value
            // instead of throwing.
            Assert.Equal(default(PaperSensorLevels), parser.Parse(new byte[] { 1, 2, 3 }));
        }
    }
}
