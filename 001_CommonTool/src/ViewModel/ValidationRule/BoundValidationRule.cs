/*
 * Accepts a bound value only if it converts to an int between LowerBound and UpperBound, checking
 * conversion, then the lower bound, then the upper, and failing with the first message that
 * applies.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace CommonTool.ViewModel.ValidationRule
{
    public class BoundValidationRule : System.Windows.Controls.ValidationRule
    {

        /// <summary>
        /// Both bounds default to 0, so when neither is set only 0 passes.
        /// </summary>
        public int LowerBound { private get; set; }
        public int UpperBound { private get; set; }


        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Convert.ToInt32 throws on text that is not a whole number; that is returned as a
            // failed result.
            int num;
            try
            {
                num = Convert.ToInt32(value);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return new System.Windows.Controls.ValidationResult(false, "Not a valid integer");
            }

            // Fails when num is below LowerBound; with bounds 0 and 10, -1 fails while 0 and 10
            // pass, so both ends are inclusive.
            if(LowerBound.CompareTo(num) > 0)
            {
                return new System.Windows.Controls.ValidationResult(false, "Exceed lower bound");
            }

            if (num.CompareTo(UpperBound) > 0)
            {
                return new System.Windows.Controls.ValidationResult(false, "Exceed upper bound");
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
}
