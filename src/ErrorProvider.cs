/*
 * Shows a message as a bordered, auto-sized label in the system tooltip colours; it is an ordinary
 * Label that can be added to any control.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelreRex
{
    /// <summary>
    /// Всплывающее сообщение об ошибке под элементом.
    /// </summary>
    public class ErrorProvider : Label
    {
        public ErrorProvider(string message)
        {
            Text = message;
            AutoSize = true;
            BorderStyle = BorderStyle.FixedSingle;
            BackColor = SystemColors.Info;
            ForeColor = SystemColors.InfoText;
        }
    }
}
