/*
 * Runs the worksheet in one Windows Forms window. The constructor configures a CanvasControl,
 * sizes it to the client area and loads the file named by the first argument. Keys reach the form
 * first: OnKeyPress forwards printable characters, and OnKeyDown turns control and function keys
 * into the command words Insert takes. Ctrl+S writes the sheet back to the same file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BelreRex.Example
{
    /// <summary>
    /// Hosts the worksheet and passes the user's keys to CanvasControl.Insert (the keys are listed
    /// in the README). The file named on the command line is opened at start and saved by Ctrl+S.
    /// </summary>
    public class MainForm : Form
    {
        private CanvasControl canvas = new CanvasControl();
        private string file;

        public MainForm(string file)
        {
            this.file = file;
            Text = "BelreRex";
            ClientSize = new Size(800, 600);
            // Lets the form's KeyDown and KeyPress handlers see every key before the focused
            // canvas does.
            KeyPreview = true;
            canvas.LangSel("EN", "EURO");
            canvas.num = 4;
            canvas.length = 70;
            canvas.fraction = 2;
            canvas.anstype = 0;
            canvas.sysset = 0;
            canvas.corner = 0;
            canvas.fontsize = 10;
            canvas.clr = new Color[] { Color.Black, Color.White, Color.White, Color.Blue };
            Controls.Add(canvas);
            canvas.ScrollLength = 17;
            // The Resize handler is attached only after ClientSize was set, so the first size is
            // passed here by hand.
            canvas.CanvasResize(ClientSize.Width, ClientSize.Height);
            Resize += delegate { canvas.CanvasResize(ClientSize.Width, ClientSize.Height); };
            KeyDown += OnKeyDown;
            KeyPress += OnKeyPress;
            // A missing file is not an error: the sheet starts empty, and the first Ctrl+S creates
            // the file through File.WriteAllText.
            if (file != null && File.Exists(file))
                canvas.OpenCanvas(File.ReadAllText(file), true);
        }

        // Arrows and Tab reach OnKeyDown instead of moving the focus.
        protected override bool ProcessDialogKey(Keys keyData)
        {
            return false;
        }

        private void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters are left to OnKeyDown. Enter, Backspace and Tab arrive as '\r',
            // '\b' and '\t', and Ctrl+C arrives as char 3, all below the space.
            if (e.KeyChar >= ' ')
                canvas.Insert(e.KeyChar.ToString());
            e.Handled = true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            string key = null;
            if (e.Control)
                switch (e.KeyCode)
                {
                    case Keys.C: key = "COPY"; break;
                    case Keys.X: key = "CUT"; break;
                    case Keys.V: key = "PASTE"; break;
                    case Keys.A: key = "SELECTALL"; break;
                    case Keys.Z: key = "UNDO"; break;
                    case Keys.Y: key = "REDO"; break;
                    // Ctrl+E and Ctrl+S act at once and leave key null; they are still swallowed
                    // below because Control is held.
                    case Keys.E: canvas.ExportHTML(); break;
                    // The file starts with a version field (characters 2 and 3) that OpenCanvas reads.
                    case Keys.S: if (file != null) File.WriteAllText(file, "BR35" + canvas.SaveCanvas(true)); break;
                }
            else
                switch (e.KeyCode)
                {
                    case Keys.Enter: key = "\r"; break;
                    case Keys.Back: key = "BACK"; break;
                    case Keys.Delete: key = "DELETE"; break;
                    case Keys.Tab: key = "TAB"; break;
                    case Keys.Left: key = "LEFT"; break;
                    case Keys.Right: key = "RIGHT"; break;
                    case Keys.Up: key = "UP"; break;
                    case Keys.Down: key = "DOWN"; break;
                    case Keys.F2: key = "\u2014"; break;
                    case Keys.F3: key = "INSERTTEXT"; break;
                    case Keys.F4: key = "CALCULATE"; break;
                    case Keys.F5: key = "RECALC"; break;
                    case Keys.F6: key = "INVERT"; break;
                    case Keys.F7: key = "EXPAND"; break;
                    case Keys.F8: key = "DET"; break;
                    case Keys.F9: key = "DIFF"; break;
                    case Keys.F11: key = CanvasControl.Type[1]; break;
                    // Shift picks the Type[41] template with four fields instead of the Type[40]
                    // one with six.
                    case Keys.F12: key = e.Shift ? CanvasControl.Type[41] + "{#;#;2;1}" : CanvasControl.Type[40] + "{#;#;#;#;2;2}"; break;
                }
            if (key != null)
                canvas.Insert(key);
            // Any Ctrl combination is swallowed even when it is unmapped. SuppressKeyPress keeps a
            // handled key from also arriving at OnKeyPress.
            if (key != null || e.Control)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Windows Forms and its clipboard need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
