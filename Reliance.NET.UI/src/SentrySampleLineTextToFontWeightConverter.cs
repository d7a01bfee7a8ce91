/*
 * WPF value converter that picks a bold or normal font weight for a sample line. It compares the
 * line's ending with the index passed as the converter parameter, and a value or parameter that is
 * not a string throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Reliance.NET.UI
{
    public class SentrySampleLineTextToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string lineText)
                throw new ArgumentNullException(nameof(value));

            if (parameter is not string sampleLineIdx)
                throw new ArgumentNullException(nameof(parameter));

            if (lineText.ToLower().Contains("occurrence"))
            {
                if (lineText.ToLower().StartsWith("occurrence") && lineText.EndsWith(sampleLineIdx))
                    return FontWeights.Bold;
                else
                    return FontWeights.Normal;
            }

            return lineText.EndsWith(sampleLineIdx) ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
