/*
 * Builds the settings list once, in a static initializer, from three factory helpers. Each helper
 * fills in the label, help text, search keywords and default value, and attaches a getter and
 * setter closure bound to one PrintSetting. Every closure goes through Read and Write, which wrap
 * the setting in a PrintSettingConfigurable and exchange a raw ushort with the printer. The
 * helpers differ only in how they map that ushort: Toggle to a bool, Numeric to an int, Combo to
 * an enum.
 */
using Reliance.NET.UI.Properties;
using ZenvoVo.Core;
using ZenvoVo.Reliance;
using ZenvoVo.Reliance.Configuration;
using ZenvoVo.Reliance.Configuration.Configurables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Reliance.NET.UI
{
    /// <summary>
    /// Every print setting the print settings screen lists, in that order, each read and written
    /// through the printer's PrintSettingConfigurable.
    /// </summary>
    public static class PrintSettingItems
    {
        /// <summary>
        /// Every item here gets this same MinRevision, so no entry in this list asks for newer
        /// firmware than any other.
        /// </summary>
        private static readonly Revlev AnyRevision = Revlev.From("1.0.0");

        /// <summary>
        /// The list is created on first use of the class, and the resource strings are read at that
        /// moment, so the labels keep the culture that was current then. Numeric takes min, max and
        /// default; Toggle's last argument is its default state.
        /// </summary>
        public static IList<IPrintSettingItem> AllSettings { get; } = new List<IPrintSettingItem>
        {
            Toggle(PrintSetting.Autocut, Resources.AUTOCUT_LABEL, Resources.AUTOCUT_ABOUT, Resources.AUTOCUT_KEYWORDS, Resources.AUTOCUT_ENABLED, Resources.AUTOCUT_DISABLED, true),
            // In quarter seconds: 1 is 0.25 s, 72 is 18 s.
            Numeric(PrintSetting.AutocutTimeout, Resources.AUTOCUT_TIMEOUT_LABEL, Resources.AUTOCUT_TIMEOUT_ABOUT, Resources.AUTOCUT_TIMEOUT_KEYWORDS, 1, 72, 12),
            Toggle(PrintSetting.CrLf, Resources.CRLF_LABEL, Resources.CRLF_ABOUT, Resources.CRLF_KEYWORDS, Resources.CRLF_ENABLED, Resources.CRLF_DISABLED, false),
            Combo<XAMLComboEjector, RelianceEjectorMode>(PrintSetting.Ejector, Resources.EJECTOR_LABEL, Resources.EJECTOR_ABOUT, Resources.EJECTOR_KEYWORDS, RelianceEjectorMode.Absolute),
            Toggle(PrintSetting.LineFeed, Resources.LINEFEED_LABEL, Resources.LINEFEED_ABOUT, Resources.LINEFEED_KEYWORDS, Resources.LINEFEED_ENABLED, Resources.LINEFEED_DISABLED, false),
            Toggle(PrintSetting.LockCpi, Resources.LOCKCPI_LABEL, Resources.LOCKCPI_ABOUT, Resources.LOCKCPI_KEYWORDS, Resources.LOCKCPI_ENABLED, Resources.LOCKCPI_DISABLED, false),
            Combo<XAMLComboNewTicketAction, NewTicketAction>(PrintSetting.NewTicketAction, Resources.NEWTICKETACT_LABEL, Resources.NEWTICKETACT_ABOUT, Resources.NEWTICKETACT_KEYWORDS, NewTicketAction.NoAction),
            Combo<XAMLComboPaperSize, PaperSizes>(PrintSetting.PaperSize, Resources.PAPERSIZE_LABEL, Resources.PAPERSIZE_ABOUT, Resources.PAPERSIZE_KEYWORDS, PaperSizes.Size80mm),
            Toggle(PrintSetting.PaperSlack, Resources.PAPERSLACK_LABEL, Resources.PAPERSLACK_ABOUT, Resources.PAPERSLACK_KEYWORDS, Resources.SLACK_COMP_ENABLED, Resources.SLACK_COMP_DISABLED, true),
            // In millimetres of ticket pushed out of the bezel.
            Numeric(PrintSetting.PresentLength, Resources.PRESENTLEN_LABEL, Resources.PRESENTLEN_ABOUT, Resources.PRESENTLEN_KEYWORDS, 0, 100, 30),
            // In percent of the normal heat.
            Numeric(PrintSetting.PrintDensity, Resources.PRINTDENSITY_LABEL, Resources.PRINTDENSITY_ABOUT, Resources.PRINTDENSITY_KEYWORDS, 50, 130, 100),
            Combo<XAMLComboPrintQuality, ReliancePrintQuality>(PrintSetting.PrintQuality, Resources.PRINTQUALITY_LABEL, Resources.PRINTQUALITY_ABOUT, Resources.PRINTQUALITY_KEYWORDS, ReliancePrintQuality.Normal),
            Toggle(PrintSetting.PullTabMode, Resources.PULLTABMODE_LABEL, Resources.PULLTABMODE_ABOUT, Resources.PULLTABMODE_KEYWORDS, Resources.PULLTABMODE_ENABLED, Resources.PULLTABMODE_DISABLED, false),
            Toggle(PrintSetting.Retract, Resources.RETRACT_LABEL, Resources.RETRACT_ABOUT, Resources.RETRACT_KEYWORDS, Resources.RETRACT_ENABLED, Resources.RETRACT_DISABLED, false),
            Toggle(PrintSetting.StartupTicket, Resources.STARTUPTICKET_LABEL, Resources.STARTUPTICKET_ABOUT, Resources.STARTUPTICKET_KEYWORDS, Resources.STARTUPTICKET_ENABLED, Resources.STARTUPTICKET_DISABLED, false),
            Combo<XAMLComboTicketTimeoutAction, TicketTimeoutAction>(PrintSetting.TimeoutAction, Resources.TIMEOUTACT_LABEL, Resources.TIMEOUTACT_ABOUT, Resources.TIMEOUTACT_KEYWORDS, TicketTimeoutAction.NoAction),
            // In seconds.
            Numeric(PrintSetting.TimeoutLength, Resources.TIMEOUTLEN_LABEL, Resources.TIMEOUTLEN_ABOUT, Resources.TIMEOUTLEN_KEYWORDS, 1, 255, 30),
            Toggle(PrintSetting.TruncatedPrint, Resources.TRUNCATEDPRINTENABLED_LABEL, Resources.TRUNCATEDPRINTENABLED_ABOUT, Resources.TRUNCATEDPRINTENABLED_KEYWORDS, Resources.TRUNCATEDPRINTENABLED_ENABLED, Resources.TRUNCATEDPRINTENABLED_DISABLED, true),
            Toggle(PrintSetting.UsbCdc, Resources.USBCDC_LABEL, Resources.USBCDC_ABOUT, Resources.USBCDC_KEYWORDS, Resources.CDC_ENABLED, Resources.CDC_DISABLED, false),
            Toggle(PrintSetting.UsbUnique, Resources.USBUNIQUE_LABEL, Resources.USBUNIQUE_ABOUT, Resources.USBUNIQUE_KEYWORDS, Resources.UNIQUE_SN, Resources.COMMON_SN, false),
        };

        /// <summary>
        /// Returns the raw 16-bit value as the printer reports it; turning it into a bool or an
        /// enum is left to the calling closure.
        /// </summary>
        private static async System.Threading.Tasks.Task<ushort> Read(ReliancePrinter printer, PrintSetting setting)
        {
            return await printer.GetConfigurableAsync(new PrintSettingConfigurable(setting));
        }

        /// <summary>
        /// The cast keeps only the low 16 bits, so value must lie in 0 to 65535; 65536, for
        /// example, would be sent as 0.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> Write(ReliancePrinter printer, PrintSetting setting, int value)
        {
            // Any return code other than SUCCESS becomes false, so callers see only whether the
            // write took, not why it failed.
            return await printer.SetConfigurableAsync(new PrintSettingConfigurable(setting) { Value = (ushort)value }) == ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Splits on commas, trims each term and drops empty ones: " a, ,b " gives a and b, and
        /// null gives an empty list.
        /// </summary>
        private static IList<string> SplitKeywords(string keywords)
        {
            return (keywords ?? string.Empty).Split(',').Select(k => k.Trim()).Where(k => k.Length > 0).ToList();
        }

        /// <summary>
        /// The getter treats any non-zero raw value as on, and the setter writes only 1 or 0, so a
        /// raw 2 reads as on and is written back as 1.
        /// </summary>
        private static TogglePrintSettingItem Toggle(PrintSetting setting, string label, string about, string keywords, string on, string off, bool defaultValue)
        {
            return new TogglePrintSettingItem
            {
                LabelText = label,
                About = about,
                Keywords = SplitKeywords(keywords),
                OnLabel = on,
                OffLabel = off,
                DefaultValue = defaultValue,
                MinRevision = AnyRevision,
                SettingGetter = async printer => await Read(printer, setting) != 0,
                SettingSetter = (printer, value) => Write(printer, setting, value ? 1 : 0),
            };
        }

        /// <summary>
        /// The raw ushort passes through as an int unchanged; Min and Max only travel on the item,
        /// and the setter sends whatever value it is given.
        /// </summary>
        private static NumericRangePrintSettingItem Numeric(PrintSetting setting, string label, string about, string keywords, int min, int max, int defaultValue)
        {
            return new NumericRangePrintSettingItem
            {
                LabelText = label,
                About = about,
                Keywords = SplitKeywords(keywords),
                Min = min,
                Max = max,
                DefaultValue = defaultValue,
                MinRevision = AnyRevision,
                SettingGetter = async printer => await Read(printer, setting),
                SettingSetter = (printer, value) => Write(printer, setting, value),
            };
        }

        /// <summary>
        /// TItem is the concrete combo item class, created through the new() constraint, and T is
        /// the enum stored in it. The getter turns the raw number into T with Enum.ToObject, which
        /// also accepts numbers that match no member. An unknown printer value therefore yields an
        /// unnamed enum value rather than an error.
        /// </summary>
        private static TItem Combo<TItem, T>(PrintSetting setting, string label, string about, string keywords, T defaultValue)
            where TItem : ComboPrintSettingItem<T>, new()
            where T : struct, IConvertible
        {
            // ToInt32(null) passes no format provider; the enum's numeric value is what Write
            // sends, so a member whose value is 2 goes out as 2.
            return new TItem
            {
                LabelText = label,
                About = about,
                Keywords = SplitKeywords(keywords),
                DefaultValue = defaultValue,
                MinRevision = AnyRevision,
                SettingGetter = async printer => (T)Enum.ToObject(typeof(T), await Read(printer, setting)),
                SettingSetter = (printer, value) => Write(printer, setting, value.ToInt32(null)),
            };
        }
    }
}
