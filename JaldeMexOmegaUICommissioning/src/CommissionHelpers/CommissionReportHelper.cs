/*
 * Builds a WPF FlowDocument report one entry at a time: each call appends a zero-margin paragraph
 * to the shared Report document, in a 20-point Segoe UI font. Success entries show the caller's
 * text, a colon, and a bold green localized success label. Error entries show a bold red error
 * label in the same layout and may add a second red paragraph with detail text. Callers read
 * Report, or replace it, to display the entries collected so far.
 */
using JaldeMex.Omega.UI.Commissioning.Resources;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace JaldeMex.Omega.UI.Commissioning.CommissionHelpers
{
    public class CommissionReportHelper
    {
        /// <summary>
        /// Shared by every Run the helper creates, so all report lines have the same size and
        /// typeface.
        /// </summary>
        private readonly double fontSize = 20.0;
        private readonly FontFamily fontFamily = new FontFamily("Segoe UI");

        /// <summary>
        /// Settable, so a caller can swap in a fresh document; later calls append to whichever
        /// document is assigned at that moment.
        /// </summary>
        public FlowDocument Report { get; set; } = new FlowDocument();

        public void ReportAddInformation(string text)
        {
            // A zero margin stacks consecutive entries tightly instead of using the default
            // paragraph spacing.
            var paragraph = new Paragraph
            {
                Margin = new Thickness(0)
            };
            paragraph.Inlines.Add(new Run
            {
                Text = text,
                FontSize = fontSize,
                FontFamily = fontFamily
            });
            Report.Blocks.Add(paragraph);
        }
        public void ReportAddSuccess(string text)
        {
            var paragraph = new Paragraph
            {
                Margin = new Thickness(0)
            };
            // The ": " suffix separates the caller's label from the coloured status word in the
            // second Run.
            paragraph.Inlines.Add(new Run
            {
                Text = text + ": ",
                FontSize = fontSize,
                FontFamily = fontFamily
            });
            paragraph.Inlines.Add(new Run
            {
                Text = Resources_Commissioning.txtSuccess,
                FontSize = fontSize,
                Foreground = Brushes.Green,
                FontWeight = FontWeights.Bold,
                FontFamily = fontFamily
            });
            Report.Blocks.Add(paragraph);
        }

        public void ReportAddError(string text, string detail = "")
        {
            var paragraph = new Paragraph
            {
                Margin = new Thickness(0)
            };
            paragraph.Inlines.Add(new Run
            {
                Text = text + ": ",
                FontSize = fontSize,
                FontFamily = fontFamily
            });
            paragraph.Inlines.Add(new Run
            {
                Text = Resources_Commissioning.error,
                FontSize = fontSize,
                Foreground = Brushes.Red,
                FontWeight = FontWeights.Bold,
                FontFamily = fontFamily
            });
            Report.Blocks.Add(paragraph);
            // The default "" skips the detail line, so an error entry is one paragraph unless
            // detail text is passed; a null detail is not equal to string.Empty and still adds the
            // paragraph.
            if (detail != string.Empty)
            {
                var paragraph2 = new Paragraph
                {
                    Margin = new Thickness(0)
                };
                paragraph2.Inlines.Add(new Run
                {

                    Text = detail,
                    FontSize = fontSize,
                    Foreground = Brushes.Red,
                    FontFamily = fontFamily
                });
                Report.Blocks.Add(paragraph2);

            }
        }
    }
}
