/*
 * Drives each setting type through ReliancePrinter against a SimulatedPrinter and reads it back,
 * so one test covers both the command encoding and what the device stores. RoundTrip writes with
 * one configurable instance and reads with a second, fresh one, so the value read can only come
 * from the device and not from the setter object. Some tests reboot between the write and the read
 * to check that values outlast a restart. The last tests cover helpers the settings rely on:
 * keyword truncation, gating by firmware revision, and display-text comparison and conversion.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ReliancePrinterStandIn;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;

namespace ZenvoVo.Tests
{
    /// <summary>
    /// Each setting written through ReliancePrinter to the printer's stand-in and read back.
    /// </summary>
    public class ConfigurablesThroughPrinterTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test starts from a new
        /// simulated printer at its factory values and no test sees another's writes.
        /// </summary>
        private readonly ReliancePrinter _printer = new(new SimulatedPrinter());

        /// <summary>
        /// The write must report SUCCESS before the read, so a refused set fails here rather than
        /// later as a wrong value. The getter carries only the keys the read needs, such as an
        /// index or a slot id, never the value itself.
        /// </summary>
        private T RoundTrip<T>(IConfigurable<T> setter, IConfigurable<T> getter)
        {
            Assert.Equal(ReturnCode.SUCCESS, _printer.SetConfigurable(setter));
            return _printer.GetConfigurable(getter);
        }

        /// <summary>
        /// Builds a Field that holds the given keyword text.
        /// </summary>
        private static Field F(string s) => new() { Value = s };

        [Fact]
        public void FlagAndByteSettings()
        {
            Assert.Equal(12, RoundTrip<byte>(new CustomCpiConfigurable { Value = 12 }, new CustomCpiConfigurable()));
            Assert.True(RoundTrip(new ProtectedModeConfigurable { Value = true }, new ProtectedModeConfigurable()));
            Assert.True(RoundTrip(new SentryTimestampEnabledConfigurable { Value = true }, new SentryTimestampEnabledConfigurable()));
            Assert.Equal(RelianceScalarMode.IDEAL, RoundTrip(new EscPosFontScalingConfigurable { Value = RelianceScalarMode.IDEAL }, new EscPosFontScalingConfigurable()));
            // PrintSettingConfigurable is keyed by a PrintSetting, so the setter and the getter
            // must be built with the same key to address the same setting.
            Assert.Equal(300, RoundTrip(new PrintSettingConfigurable(PrintSetting.TimeoutLength) { Value = 300 }, new PrintSettingConfigurable(PrintSetting.TimeoutLength)));
            // Retract is never written in this test, so this reads its value on a fresh printer,
            // which is 0.
            Assert.Equal(0, _printer.GetConfigurable(new PrintSettingConfigurable(PrintSetting.Retract)));
        }

        [Fact]
        public async Task StitoSettings()
        {
            // The two flags are set to opposite values, so a swap of their order in the command or
            // in the reply would fail one of the two asserts below.
            var global = RoundTrip(new StitoGlobalConfigurable { Value = new GlobalStitoSettings { EnableParsing = false, CaseSensitive = true } }, new StitoGlobalConfigurable());
            Assert.False(global.EnableParsing);
            Assert.True(global.CaseSensitive);

            // The getter has the same index 2 but an empty keyword: the index alone picks which
            // stored keyword comes back.
            var keyword = RoundTrip(
                new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = 2, Keyword = F("VOID") } },
                new DisableKeywordConfigurable { Value = new DisableKeywordConfiguration { Index = 2, Keyword = new Field() } });
            Assert.Equal("VOID", keyword.Keyword.Value);

            var template = RoundTrip(
                new StitoTemplateConfigurable { Value = new StitoTemplateConfiguration { Index = 1, Enabled = true, Keyword = F("CASHOUT") } },
                new StitoTemplateConfigurable { Value = new StitoTemplateConfiguration { Index = 1 } });
            Assert.True(template.Enabled);
            // The trim drops any trailing NUL padding in the reply before the keyword is compared.
            Assert.Equal("CASHOUT", template.Keyword.Value.TrimEnd((char)0));
            // The reboot, followed by a second read, checks that the template keyword persists
            // across a restart of the device.
            Assert.Equal(ReturnCode.SUCCESS, _printer.Reboot());
            Assert.Equal("CASHOUT", _printer.GetConfigurable(new StitoTemplateConfigurable { Value = new StitoTemplateConfiguration { Index = 1 } }).Keyword.Value.TrimEnd((char)0));

            // Field 4 of template 1 takes the <date-time> token, which goes to the device as a
            // single byte, and must read back as the token text.
            var field = RoundTrip(
                new StitoFieldConfigurable { Value = new StitoFieldConfiguration { TemplateIndex = 1, FieldIndex = 4, Keyword = F("<date-time>") } },
                new StitoFieldConfigurable { Value = new StitoFieldConfiguration { TemplateIndex = 1, FieldIndex = 4 } });
            Assert.Equal("<date-time>", field.Keyword.Value);

            // Field 5 is never set, so the async read gives an empty keyword rather than null or
            // the text of field 4.
            var otherField = await _printer.GetConfigurableAsync(new StitoFieldConfigurable { Value = new StitoFieldConfiguration { TemplateIndex = 1, FieldIndex = 5 } });
            Assert.Equal(string.Empty, otherField.Keyword.Value);
        }

        [Fact]
        public void SentrySettings()
        {
            var payout = new SentryPayoutConfig { Mode = SentryPayoutParsingModes.Skip, CaseSensitive = true, Keyword = "CASH OUT", LineNumberToParseOn = 3, NumberOfOccurrencesToSkip = 1 };
            // Before any write, a fresh printer reports the payout mode as Unused.
            Assert.Equal(SentryPayoutParsingModes.Unused, _printer.GetConfigurable(new SentryPayoutConfigurable()).Mode);
            // The whole payout config is compared through its ToString text, so a change in any of
            // its five fields fails the assert.
            Assert.Equal(payout.ToString(), RoundTrip(new SentryPayoutConfigurable { Value = payout }, new SentryPayoutConfigurable()).ToString());

            Assert.Equal("PRE", RoundTrip(new Sentry2PreSentryConfigurable { Value = new Sentry2PreSentryConfig { PreSentryKeyword = "PRE" } }, new Sentry2PreSentryConfigurable()).PreSentryKeyword);
            Assert.Equal("DUP", RoundTrip(new Sentry2DuplicateConfigurable { Value = new Sentry2DuplicateConfig { DuplicateKeyword = "DUP" } }, new Sentry2DuplicateConfigurable()).DuplicateKeyword);

            // Multi-duplicate slots are addressed by id, so the getter needs id 2 as well, and the
            // value read back keeps that id.
            var slot = RoundTrip(new Sentry2MultiDuplicateConfigurable { id = 2, Value = new Sentry2MultiDuplicateConfig { DuplicateKeyword = "DUP3" } }, new Sentry2MultiDuplicateConfigurable { id = 2 });
            Assert.Equal(("DUP3", 2), (slot.DuplicateKeyword, slot.id));
            // Slot 1 is never written and reads empty, which shows that writing slot 2 changed
            // only slot 2.
            Assert.Equal(string.Empty, _printer.GetConfigurable(new Sentry2MultiDuplicateConfigurable { id = 1 }).DuplicateKeyword);

            // Unpair: Disabled is written without a save, then the printer restarts.
            Assert.Equal(ReturnCode.SUCCESS, _printer.SetConfigurable(new SentryPayoutConfigurable { Value = new SentryPayoutConfig { Mode = SentryPayoutParsingModes.Disabled } }));
            Assert.Equal(ReturnCode.SUCCESS, _printer.Reboot());
            // After the restart the mode reads Disabled, so the unsaved write still took effect.
            Assert.Equal(SentryPayoutParsingModes.Disabled, _printer.GetConfigurable(new SentryPayoutConfigurable()).Mode);
        }

        [Fact]
        public void SerialSettings()
        {
            var factory = _printer.GetConfigurable(new Rs232Configurable());
            Assert.Equal((9600, (byte)8, SerialParity.None, SerialStopbits.One), (factory.BaudRate, factory.Databits, factory.Parity, factory.Stopbits));

            // Baud rate, data bits, parity and stop bits all differ from the factory values
            // asserted above, so a field dropped in the round trip would show in the ToString
            // comparison.
            var config = new SerialConfigurationBuilder().SetBaudRate(115200).SetDataBits(7).SetParity(SerialParity.Even)
                .SetStopBits(SerialStopbits.Two).SetFlowControl(SerialHandshake.XON_XOFF).Build();
            Assert.Equal(config.ToString(), RoundTrip(new Rs232Configurable(config), new Rs232Configurable()).ToString());

            // GetEnumName returns each handshake's display text, which differs from the member
            // name, as XON_XOFF becomes Xon/Xoff.
            Assert.Equal(new[] { "None", "Xon/Xoff", "RTS/CTS" }, new[] { SerialHandshake.NONE, SerialHandshake.XON_XOFF, SerialHandshake.RTS_CTS }.Select(h => h.GetEnumName()));
            Assert.Equal(0x11, _printer.GetConfigurable(new XonXoffConfigurable()).Xon);
            // Both codes differ from the factory Xon of 0x11, so reading them back proves the
            // write reached the device.
            var codes = RoundTrip(new XonXoffConfigurable { Value = new XonXoffConfiguration { Xon = 0x21, Xoff = 0x23 } }, new XonXoffConfigurable());
            Assert.Equal((0x21, 0x23), (codes.Xon, codes.Xoff));
        }

        [Fact]
        public void SentryKeywordIsTruncatedToWhatThePrinterStores()
        {
            // The keyword has 25 characters, five more than the printer keeps.
            var config = new SentryPayoutConfig { Mode = SentryPayoutParsingModes.Standard, Keyword = new string('K', 25) };

            // MakeTruncatedCopy returns a new config cut to 20 characters and leaves the original
            // keyword at its full length, as the asserts below check.
            var truncated = config.MakeTruncatedCopy();

            Assert.Equal(new string('K', 20), truncated.Keyword);
            Assert.Equal(25, config.Keyword.Length);
            Assert.NotEqual(config.ToString(), truncated.ToString());
        }

        [Fact]
        public void VersionMapGatesFeaturesByRevision()
        {
            Assert.False(VersionMap.GetSupportsSentry(null));
            // Sentry support starts at 1.27.0, so 1.26.9, one step below it, is refused, and a
            // null revision is refused as well.
            Assert.False(VersionMap.GetSupportsSentry(new Revlev(1, 26, 9)));
            Assert.True(VersionMap.GetSupportsSentry(new Revlev(1, 27, 0)));
            // 1.39.0 is still too old for Sentry2.
            Assert.False(VersionMap.GetSupportsSentry2(new Revlev(1, 39, 0)));
            Assert.True(VersionMap.GetSupportsSentryTimestamp(new Revlev(1, 45, 0)));
            // The Retract action first appears at 1.20.0, so 1.19.0 does not list it.
            Assert.DoesNotContain(NewTicketAction.Retract, VersionMap.GetSupportedNewTicketActions(new Revlev(1, 19, 0)));
            Assert.Contains(NewTicketAction.Retract, VersionMap.GetSupportedNewTicketActions(new Revlev(1, 20, 0)));
        }

        /// <summary>
        /// Quarter has display text through EnumMember and Whole has none, so the converter test
        /// covers both the attribute and the fallback to the member name.
        /// </summary>
        private enum Fraction
        {
            [EnumMember(Value = "1/4\"")]
            Quarter,
            Whole,
        }

        [Fact]
        public void ComparersAndConverterUseDisplayText()
        {
            var comparer = new StringCompareIgnoreSpaceAndCase();
            Assert.True(comparer.Equals("Paper Size", "papersize"));
            // Equal strings must also give equal hash codes, or the comparer would fail as the key
            // comparer of a dictionary or set.
            Assert.Equal(comparer.GetHashCode("Paper Size"), comparer.GetHashCode("PAPERSIZE"));
            // Only spaces and case are ignored, so an extra letter still makes the strings differ.
            Assert.False(comparer.Equals("paper", "papers"));

            var converter = new EnumDescriptionTypeConverter(typeof(Fraction));
            Assert.Equal("1/4\"", converter.ConvertToString(Fraction.Quarter));
            Assert.Equal("Whole", converter.ConvertToString(Fraction.Whole));
        }
    }
}
