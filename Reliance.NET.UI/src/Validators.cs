/*
 * WPF ValidationRules for form input: fixed-length serial numbers, string length bounds, e-mail
 * format, an integer range and bounded ASCII-only text. Each rule treats a null value as an empty
 * string and reports failure as a ValidationResult with a message. The final serial-number rule
 * extends the basic one and rejects placeholders that the basic rule allows.
 */
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace Reliance.NET.UI
{
    /// <summary>
    /// Accepts a value of exactly Length characters, 9 by default, whose digits may be preceded by
    /// '*' placeholders.
    /// </summary>
    internal class PTISerialNumValidator : ValidationRule
    {
        protected int _Length = 9;

        public int Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        protected string _ErrLength = Properties.Resources.VALIDATOR_MUST_BE_9_DIGITS;
        protected string ErrorMessageFormat = Properties.Resources.TIP_SN_FORMAT;

        public string ErrLength
        {
            get { return _ErrLength; }
            set { _ErrLength = value; }
        }

        public string ErrFormat
        {
            get { return ErrorMessageFormat; }
            set
            {
                ErrorMessageFormat = value;
            }
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);
            var strVal = (value ?? string.Empty).ToString();

            // Length is checked before trimming, so the stars count toward it: "***123456" has 9
            // characters and passes.
            if (string.IsNullOrEmpty(strVal) || (strVal.Length != Length))
            {
                return new ValidationResult(false, ErrLength);
            }

            // TrimStart removes every leading star, not just one. An all-star value leaves an
            // empty string, which fails the parse below with the format message.
            if (strVal[0] == '*')
                strVal = strVal.TrimStart('*');

            int intVal;
            // With the default length of 9, any digit string fits in an int. A Length of 10 or
            // more makes values above 2147483647 fail with the format message.
            if (!int.TryParse(strVal, out intVal))
            {
                result = new ValidationResult(false, ErrFormat);
            }
            return result;
        }
    }

    /// <summary>
    /// This validator checks for a valid serial numeber, 
    /// for the Prod SN setting event, where accepting SN 
    /// with placeholder '*' characters is not acceptable 
    /// </summary>
    internal class PTIFinalSerialNumValidator : PTISerialNumValidator
    {
        protected string ErrorMessageLength = Properties.Resources.VALIDATOR_FINAL_SN_ERROR;
        
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			ValidationResult result = new(true, null);
            var strVal = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strVal) || (strVal.Length != Length))
            {
                return new ValidationResult(false, ErrLength);
            }

            // A star in any other position is left to the parse below and fails as a format error.
            if (strVal[0] == '*')
            {
                result = new ValidationResult(false, Reliance.NET.UI.Properties.Resources.VALIDATOR_INVALID_PRODUCT_SN);
                return result;
            }
            int intVal;
            if (!int.TryParse(strVal, out intVal))
            {
                result = new ValidationResult(false, ErrFormat);
            }
            else
            {
                // An all-zero serial such as "000000000" passes the length and parse checks, so it
                // is rejected here.
                if (intVal == 0)
                {
                    result = new ValidationResult(false, Reliance.NET.UI.Properties.Resources.VALIDATOR_INVALID_PRODUCT_SN);
                    return result;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Checks only the string length against Min and Max, both inclusive, with defaults of 0 and
    /// 32. The characters themselves are not inspected.
    /// </summary>
    public class ASCIINByteString : ValidationRule
    {
        private int _min;
        public int Min
        {
            get { return _min; }
            set
            {
                _min = value;
            }
        }

        private int _max = 32;
        public int Max
        {
            get { return _max; }
            set
            {
                _max = value;
            }
        }

        public string ErrBounds
        {
            get
            {
                // The message is built on each read from the current Min and Max, so it reflects
                // later changes to either.
                return string.Format(Reliance.NET.UI.Properties.Resources.VALIDATOR_FMT_LEN, Min, Max);
            }
            private set { }
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);
            var strVal = (value ?? string.Empty).ToString();

            if (strVal.Length < Min)
            {
                result = new ValidationResult(false, ErrBounds);
            }
            else if (strVal.Length > Max)
            {
                result = new ValidationResult(false, ErrBounds);
            }

            return result;
        }
    }

    /// <summary>
    /// Fails with the invalid-email message whenever StandardRegex.IsValidEmail rejects the text.
    /// </summary>
    public class EmailValidator : ValidationRule
    {
        public string ErrFormat
        {
            get => Properties.Resources.VALIDATOR_INVALID_EMAIL;
            private set
            {

            }
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            var strVal = (value ?? string.Empty).ToString();

            var isValid = ZenvoVo.Core.Utilities.StandardRegex.IsValidEmail(strVal);

            if (isValid)
                return result;

            return new ValidationResult(false, ErrFormat);
        }
    }

    /// <summary>
    /// Accepts text that parses as an int from Min to Max inclusive, 1 to 1000 by default.
    /// Unparsable text gets the same bounds message.
    /// </summary>
    public class IntegerRangeValidation : ValidationRule
    {
        private int _min = 1;
        public int Min
        {
            get { return _min; }
            set
            {
                _min = value;
            }
        }

        private int _max = 1000;
        public int Max
        {
            get { return _max; }
            set
            {
                _max = value;
            }
        }

        public string ErrBounds
        {
            get
            {
                return string.Format(Properties.Resources.VALIDATOR_FMT_LEN, Min, Max);
            }
            private set { }
        }

        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = new ValidationResult(true, null);
            var strVal = (value ?? string.Empty).ToString();

            int intVal;
            if (!int.TryParse(strVal, out intVal))
            {
                result = new ValidationResult(false, ErrBounds);
            }

            // A failed parse leaves intVal at 0 and the result is already a failure, so unparsable
            // text never passes. For example, "abc" and "1001" both fail.
            if (intVal < Min || intVal > Max)
            {
                result = new ValidationResult(false, ErrBounds);
            }

            return result;
        }
    }

    /// <summary>
    /// Works like the length rule above with the same 0 to 32 defaults, but also rejects non-ASCII
    /// characters and can read the value behind a binding.
    /// </summary>
    public class IsASCIINByteString : ValidationRule
    {
        public IsASCIINByteString()
        {
            Max = 32;
            Min = 0;
        }

        public int Min { get; set; }
        public int Max { get; set; }

        /// <summary>
        /// This message and the ASCII message below are fixed English text rather than resource
        /// strings.
        /// </summary>
        string _errBounds => string.Format("Length must be between {0} and {1} inclusive", Min, Max);

        /// <summary>
        /// When implemented in a derived class, performs validation checks on a value.
        /// </summary>
        /// <param name="value">The value from the binding target to check.</param>
        /// <param name="cultureInfo">The culture to use in this rule.</param>
        /// <returns>
        /// A <see cref="T:System.Windows.Controls.ValidationResult"/> object.
        /// </returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            value = GetBoundValue(value);
            ValidationResult result = new ValidationResult(true, null);
            var strVal = (value ?? string.Empty).ToString();

            //Validate length is not less than Min
            if (strVal.Length < Min)
            {
                return new ValidationResult(false, _errBounds);
            }

            //Validate length is not greater than Max
            if (strVal.Length > Max)
            {
                return new ValidationResult(false, _errBounds);
            }

            // Any character code of 128 or above fails, so "café" is rejected while tabs and other
            // control characters pass.
            if (strVal.Any((char c) => c >= 128))
            {
                return new ValidationResult(false, "Keyword must consist only of ASCII characters");
            }

            return result;
        }

        /// <summary>
        /// When the ValidationStep is UpdatedValue or CommittedValue, WPF passes the
        /// BindingExpression instead of the value. This method then reads the bound property from
        /// the source item by reflection.
        /// </summary>
        static object GetBoundValue(object value)
        {
            var bindingExpression = value as BindingExpression;
            if (bindingExpression == null)
            {
                return value;
            }

            var item = bindingExpression.DataItem;
            var propertyName = bindingExpression.ParentBinding.Path.Path;

            // Only a simple property name resolves. A dotted path or a missing item yields null,
            // which is then checked as an empty string.
            return item?.GetType().GetProperty(propertyName)?.GetValue(item, null);
        }
    }
}
