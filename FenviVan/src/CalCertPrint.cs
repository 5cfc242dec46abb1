/*
 * Turns a CalCert into a PrintDocument and then either shows a preview or prints after the user
 * confirms the print dialog. Document sets up the page drawing from CalCert.TextLines. Print owns
 * the document and the dialogs and disposes them. Any exception on either path is written to the
 * console and shown in a message box rather than passed to the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace FenviVan
{
    /// <summary>
    /// Prints a calibration certificate, or shows it in a print preview.
    /// </summary>
    public class CalCertPrint
    {
        public void Print(CalCert cert, string preparedBy, bool preview)
        {
            try
            {
                // The document is disposed once the dialog closes, so the PrintPage handler can
                // only run while the preview is open or during doc.Print.
                using (var doc = Document(cert, preparedBy))
                {
                    if (preview)
                    {
                        using (var dialog = new PrintPreviewDialog { Document = doc })
                        {
                            dialog.ShowDialog();
                        }
                    }
                    else
                    {
                        using (var dialog = new PrintDialog { Document = doc })
                        {
                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                // Only OK prints; cancelling the dialog leaves nothing printed and
                                // raises no error.
                                doc.Print();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: printing failed: " + e);
                MessageBox.Show("Printing failed: " + e.Message, "Calibration Certificate");
            }
        }

        /// <summary>
        /// A one-page document that draws the certificate's lines, the title larger.
        /// </summary>
        public PrintDocument Document(CalCert cert, string preparedBy)
        {
            var doc = new PrintDocument { DocumentName = "Calibration Certificate " + cert.serial };
            doc.PrintPage += (s, e) =>
            {
                float y = e.MarginBounds.Top;
                // Both fonts are created for each PrintPage event and disposed when that event
                // ends.
                using (var title = new Font(FontFamily.GenericSansSerif, 18, FontStyle.Bold))
                using (var text = new Font(FontFamily.GenericSansSerif, 11))
                {
                    foreach (string line in cert.TextLines(preparedBy))
                    {
                        // The font is chosen by position: y equals the top margin only for the
                        // first line, since y grows after every line.
                        var font = (y == e.MarginBounds.Top) ? title : text;
                        e.Graphics.DrawString(line, font, Brushes.Black, e.MarginBounds.Left, y);
                        // The step is 1.6 times the font's height; a height of 20 units moves y by
                        // 32. Every line is drawn on the single page.
                        y += font.GetHeight(e.Graphics) * 1.6f;
                    }
                }
            };
            return doc;
        }
    }
}
