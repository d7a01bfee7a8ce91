
/*
 * Sentry parsing modes, each carrying a Description text and a type converter for display.
 */
using System.Windows;
using ZenvoVo.Reliance.Configuration;
using System.ComponentModel;

namespace Reliance.NET.UI.ViewModels
{
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum SentryParsingViews
    {
        /// <summary>
        /// The display text differs from the member name, for example Skip carries Custom Keyword.
        /// </summary>
        [Description("Default")]
        Standard,
        [Description("Custom Keyword")]
        Skip,
        [Description("Exact Line")]
        Exact,
    }
}
