/*
 * One-way converter that reduces a list of error messages to the single string a label shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace ralnelia.Converters
{
    /// <summary>
    /// Shows the first message of a ValidatableObject's Errors, or nothing.
    /// </summary>
    public class FirstValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a string sequence, or an empty one, gives null, which leaves the
            // label blank.
            return (value as IEnumerable<string>)?.FirstOrDefault();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
