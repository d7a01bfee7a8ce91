/*
 * Shows or hides a WPF element depending on whether the bound ToolsModes value contains the mode
 * given as the converter parameter. Only Sterilization, Firmware and Printer are tested; any other
 * parameter, Unknown included, gives Hidden.
 */
using System;
using System.Windows;
using System.Windows.Data;
using ZenvoVo.Dongle;

namespace Reliance.NET.UI
{
    public class ToolsModeVisibilityConvertor : IValueConverter
    {
        #region IValueConverter

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            if(value is null)
                throw new ArgumentNullException(nameof(value));

            if (parameter is null)
                throw new ArgumentNullException(nameof(parameter));

            ToolsModes hasToolsModesValue = ToolsModes.Unknown;
            // These casts throw InvalidCastException when the value or parameter is, for example,
            // a string.
            ToolsModes toolsModesValue = (ToolsModes)value;
            ToolsModes toolsModeFilter = (ToolsModes)parameter;

            switch (toolsModeFilter)
            {
                case ToolsModes.Sterilization:
                    hasToolsModesValue = ToolsModes.Sterilization;
                    break;
                case ToolsModes.Firmware:
                    hasToolsModesValue = ToolsModes.Firmware;
                    break;
                case ToolsModes.Printer:
                    hasToolsModesValue = ToolsModes.Printer;
                    break;
            }

            if (hasToolsModesValue == ToolsModes.Unknown) return Visibility.Hidden;
            // HasFlag needs every bit of the mode to be set: Firmware | Printer with the parameter
            // Printer gives Visible; otherwise the result is Collapsed, which, unlike Hidden,
            // frees the layout space.
            return toolsModesValue.HasFlag(hasToolsModesValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion IValueConverter
    }
}
