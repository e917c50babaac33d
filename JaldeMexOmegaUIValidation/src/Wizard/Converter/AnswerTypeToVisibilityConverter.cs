/*
 * Maps a wizard step's AnswerType to the visibility of one answer button, where the
 * ConverterParameter names that button. Works one way only; a null value, a null parameter or an
 * unlisted answer type collapses the button.
 */
using System;
using System.Windows.Data;
using System.Windows;
using JaldeMex.Omega.UI.Validation.Wizard.Model;

namespace JaldeMex.Omega.UI.Validation.Wizard.Converter
{
    public class AnswerTypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;

            var answerType = (AnswerType)value;

            if (parameter == null)
                return Visibility.Collapsed;

            var param = (string)parameter;

            // Parameter names are compared exactly and case-sensitively; YesNo shows both the
            // "Yes" and "No" buttons, and ProgBusTools shows "Prog" and "Bus".
            switch (answerType)
            {
                case AnswerType.Next:
                    return param == "Next" ? Visibility.Visible : Visibility.Collapsed;
                case AnswerType.YesNo:
                    return param == "Yes" || param == "No" ? Visibility.Visible : Visibility.Collapsed;
                case AnswerType.Ok:
                    return param == "Ok" ? Visibility.Visible : Visibility.Collapsed;
                case AnswerType.ProgBusTools:
                    return param == "Prog" || param == "Bus" ? Visibility.Visible : Visibility.Collapsed;
                case AnswerType.Triggered:
                    return param == "Triggered" ? Visibility.Visible : Visibility.Collapsed;
                default:
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Visibility is never converted back to an AnswerType, so bindings must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
