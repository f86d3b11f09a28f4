/*
 * Exercises CanvasControl without a form, using the Insert command words that MainForm sends.
 * Reflection calls the protected mouse handlers and sets one private field. Each test builds a
 * fresh sheet with Sheet, types into it and checks els, element positions and saved text. The last
 * two tests check the clipboard format table and BitmapSaver on their own.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Windows Forms and the clipboard are used from one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelreRex.Tests
{
    public class SheetTests
    {
        // A worksheet set up the way the example program sets it.
        static CanvasControl Sheet()
        {
            // Same settings as MainForm, but with a fixed 600 by 400 size; anstype, sysset and
            // corner are left unset.
            CanvasControl c = new CanvasControl();
            c.LangSel("EN", "EURO");
            c.num = 4;
            c.length = 70;
            c.fraction = 2;
            c.fontsize = 10;
            c.clr = new Color[] { Color.Black, Color.White, Color.White, Color.Blue };
            c.ScrollLength = 17;
            c.CanvasResize(600, 400);
            return c;
        }

        static void Type(CanvasControl c, string keys)
        {
            // One Insert per character, as the form's KeyPress handler sends them.
            foreach (char k in keys)
                c.Insert(k.ToString());
        }

        static void Mouse(Control target, string on, int x, int y)
        {
            // The handlers are protected, so reflection calls them; x and y are relative to the
            // target control.
            target.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(target, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        static T Find<T>(Control parent) where T : Control
        {
            // Depth-first: a match inside an earlier child's subtree wins over later siblings, and
            // null means there is none anywhere.
            foreach (Control child in parent.Controls)
            {
                if (child is T) return (T)child;
                T inner = Find<T>(child);
                if (inner != null) return inner;
            }
            return null;
        }

        [Fact]
        public void TypedEquationIsAnswered()
        {
            CanvasControl c = Sheet();
            Type(c, "1+2=");
            // Typing '=' computes at once, appends the answer and gives the element its image.
            Assert.Equal("1+2=3", c.els[0].equation);
            Assert.NotNull(c.els[0].Image);
            // The F2 character replaces the '=' and keeps the answer.
            Type(c, "\u2014");
            Assert.Equal("1+2\u20143", c.els[0].equation);
        }

        [Fact]
        public void DefinitionsAboveAndLeftReachLaterEquations()
        {
            CanvasControl c = Sheet();
            Type(c, "a*2=");
            c.Insert("\r");
            Type(c, "a:3");
            c.Insert("\r");
            Type(c, "f(x;y):x*y+a");
            c.Insert("\r");
            // The last line reads a and f from the lines above it: 2*3 + 3 - 6 = 3. The first
            // line, above a:3, gets #.
            Type(c, "f(2;a)-a*2=");
            Assert.Equal("a*2=#", c.els[0].equation);
            Assert.Equal("f(2;a)-a*2=3", c.els[3].equation);
            // after a definition changes, RECALC refreshes every answer in reading order
            c.els[1].equation = "a:4";
            // Both the text and its parsed form are replaced, because the element keeps them
            // apart. With a = 4 the answer becomes 8 + 4 - 8 = 4.
            c.els[1].vis.Init("a:4");
            c.Insert("RECALC");
            Assert.Equal("f(2;a)-a*2=4", c.els[3].equation);
        }

        [Fact]
        public void FailedAnswerShowsPopup()
        {
            CanvasControl c = Sheet();
            Type(c, "1/0=");
            // Division by zero leaves # as the answer and shows Lang[57] in a popup placed below
            // the element.
            Assert.Equal("{1}/{0}=#", c.els[0].equation);
            ErrorProvider err = Find<ErrorProvider>(c);
            Assert.Equal(CanvasControl.Lang[57], err.Text);
            Assert.True(err.Top >= c.els[0].Bottom);
            // Enter moves on and removes the popup.
            c.Insert("\r");
            Assert.Null(Find<ErrorProvider>(c));
        }

        [Fact]
        public void CursorMovesOnTheGrid()
        {
            CanvasControl c = Sheet();
            c.Insert("RIGHT");
            c.Insert("RIGHT");
            c.Insert("DOWN");
            Type(c, "5");
            // The cursor moves on a 9-pixel grid: two steps right and one down place the element
            // at (18, 9).
            Assert.Equal(new Point(18, 9), c.els[0].Location);
            c.Insert("\r");
            Type(c, "6");
            Assert.True(c.els[1].Top > c.els[0].Top && c.els[1].Left == 18);
            // The scroll range keeps a full viewport height beyond the lowest element.
            Assert.True(c.vScrollBar1.Maximum >= 400 + c.els[1].Bottom);
        }

        [Fact]
        public void SaveAndOpenBothFormats()
        {
            CanvasControl c = Sheet();
            Type(c, "1+2=");
            c.Insert("\r");
            c.Insert("INSERTTEXT");
            Type(c, "Hi");
            c.Insert("\r");
            Type(c, "there");
            // Resizes the text block being edited, and the saved text must carry that size.
            c.SetSize(16);
            c.Insert("SELECTALL");
            c.SetColor(Color.Red, 0);
            // Prefixed as MainForm's Ctrl+S does, so OpenCanvas finds the version it reads.
            string saved = "BR35" + c.SaveCanvas(true);
            CanvasControl d = Sheet();
            d.OpenCanvas(saved, true);
            Assert.Equal(2, d.els.Length);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(c.els[i].equation, d.els[i].equation);
                Assert.Equal(c.els[i].Location, d.els[i].Location);
                Assert.Equal(c.els[i].et, d.els[i].et);
            }
            Assert.Equal("Hi\rthere", d.els[1].equation);
            Assert.Equal(Color.Red.ToArgb(), d.els[0].vis.clr[0].ToArgb());
            Assert.Equal(16, d.els[1].txt.FontHeight);
            // the older format: tab-separated lines under a version below 35
            CanvasControl e = Sheet();
            // After the type and the text come x, y and font height, as the asserts show, then
            // four further values.
            e.OpenCanvas("BR34\nequ\t2*3\t36\t18\t12\t-16777216\t-1\t-1\t-16776961\ntxt\tnote\t90\t18\t10\t-16777216\t-1\t-1\t-16776961", true);
            Assert.Equal("2*3", e.els[0].equation);
            Assert.Equal(new Point(36, 18), e.els[0].Location);
            Assert.Equal(12, e.els[0].vis.FontHeight);
            Assert.Equal(ElType.Txt, e.els[1].et);
        }

        [Fact]
        public void EmptySheetSavesAndOpens()
        {
            string saved = "BR35" + Sheet().SaveCanvas(true);
            // An empty sheet saves as an empty string, so the file is the prefix alone.
            Assert.Equal("BR35", saved);
            CanvasControl d = Sheet();
            d.OpenCanvas(saved, true);
            Assert.DoesNotContain(d.els, el => el != null);
        }

        [Fact]
        public void CopyPasteSelectAllAndDelete()
        {
            CanvasControl c = Sheet();
            Type(c, "1+2");
            c.Insert("\r");
            Type(c, "x");
            c.Insert("\r");
            c.Insert("SELECTALL");
            c.Insert("COPY");
            for (int i = 0; i < 10; i++)
                c.Insert("DOWN");
            c.Insert("PASTE");
            Assert.Equal(4, c.els.Length);
            Assert.Equal("1+2", c.els[2].equation);
            // The pasted pair keeps its vertical spacing.
            Assert.Equal(c.els[1].Top - c.els[0].Top, c.els[3].Top - c.els[2].Top);
            c.Insert("SELECTALL");
            c.Insert("DELETE");
            Assert.DoesNotContain(c.els, el => el != null);
        }

        [Fact]
        public void MouseSelectsMovesAndSnaps()
        {
            CanvasControl c = Sheet();
            Type(c, "1+2");
            c.Insert("\r");
            Type(c, "3");
            c.Insert("\r");
            Control panel = c.els[0].Parent;
            // rubber band over both
            Mouse(panel, "OnMouseDown", 200, 200);
            Mouse(panel, "OnMouseMove", 0, 0);
            Mouse(panel, "OnMouseUp", 0, 0);
            Assert.True(c.els[0].select && c.els[1].select);
            // drag the group by an element, then release: positions snap to 9 px
            Mouse(c.els[0], "OnMouseDown", 5, 5);
            Mouse(c.els[0], "OnMouseMove", 30, 15);
            Mouse(c.els[0], "OnMouseUp", 30, 15);
            // The group moves by (25, 10) from x = 0, and the first element starts at y = 0. Each
            // coordinate snaps to the nearest multiple of 9, so 25 becomes 27 and 10 becomes 9.
            Assert.Equal(27, c.els[0].Left);
            Assert.Equal(9, c.els[0].Top);
            Assert.Equal(27, c.els[1].Left);
            // dragged to the left edge, the sheet scrolls back no further than its start
            c = Sheet();
            c.Insert("RIGHT");
            Type(c, "1+2");
            c.Insert("\r");
            c.hScrollBar1.Value = 5;
            // The private CanScroll flag is set directly so that the drag may scroll the sheet.
            typeof(CanvasControl).GetField("CanScroll", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, true);
            Mouse(c.els[0], "OnMouseDown", 2, 5);
            Mouse(c.els[0], "OnMouseMove", 0, 5);
            Mouse(c.els[0], "OnMouseUp", 0, 5);
            // From 5, the drag toward the left edge must stop the scroll at 0 and not go below it.
            Assert.Equal(0, c.hScrollBar1.Value);
            // a click on a later element while an emptied text block is edited lands on that element
            c = Sheet();
            c.Insert("INSERTTEXT");
            Type(c, "x");
            panel = c.els[0].Parent;
            Mouse(panel, "OnMouseDown", 100, 100);
            Type(c, "1");
            Mouse(panel, "OnMouseDown", 200, 200);
            Type(c, "2");
            // Clicking the text block and pressing BACK empties it.
            Mouse(c.els[0], "OnMouseDown", 8, 8);
            c.Insert("BACK");
            Mouse(c.els[2], "OnMouseDown", c.els[2].Width / 2, c.els[2].Height / 2);
            Type(c, "9");
            // The emptied block is gone and the indices shift: the '1' and '2' elements become
            // els[0] and els[1], and the 9 went to the '2'.
            Assert.Equal("1", c.els[0].equation);
            Assert.Equal("29", c.els[1].equation);
        }

        [Fact]
        public void CommandsOnAHighlightedPart()
        {
            CanvasControl c = Sheet();
            Type(c, "mat{1;2;3;4;2;2}");
            EndVision ev = c.els[0].vis.Init(c.els[0].equation);
            // Clicking at the left edge and dragging to the right highlights the whole matrix. DET
            // then works on it and puts -2 in a new element below.
            c.els[0].vis.Click(c.els[0].equation, 2, ev.bmp.Height / 2);
            c.els[0].vis.Drag(c.els[0].equation, ev.bmp.Width - 2, ev.bmp.Height / 2);
            c.Insert("DET");
            Assert.Equal("-2", c.els[1].equation);
            Assert.True(c.els[1].Top > c.els[0].Top);
        }

        [Fact]
        public void SizeColourAndLanguage()
        {
            CanvasControl c = Sheet();
            Type(c, "1+2");
            int h = c.els[0].Height;
            c.SetSize(20);
            Assert.Equal(20, c.els[0].vis.FontHeight);
            Assert.True(c.els[0].Height > h);
            c.SetColor(Color.Green, 2);
            Assert.Equal(Color.Green.ToArgb(), c.els[0].vis.clr[2].ToArgb());
            c.Insert("\r");
            c.SetSize(14);
            // With nothing being edited after Enter, SetSize changes the sheet's default size
            // instead.
            Assert.Equal(14, c.fontsize);
            c.LangSel("DE", "WORLD");
            Type(c, "tan{0}+q=");
            // q has no value, so the error comes from the German table with q in front.
            Assert.Equal("q" + CanvasControl.LangDE[2], Find<ErrorProvider>(c).Text);
            // Lang is static and shared with the other tests, so the language is set back.
            c.LangSel("EN", "EURO");
        }

        [Fact]
        public void TextBlocks()
        {
            CanvasControl c = Sheet();
            c.Insert("INSERTTEXT");
            Type(c, "Hello");
            c.Insert("\r");
            Type(c, "World");
            Assert.Equal("Hello\rWorld", c.els[0].equation);
            int line = c.els[0].Height;
            // BACK at a line start joins the lines; UP keeps the column within the shorter line
            c.Insert("LEFT");
            c.Insert("LEFT");
            c.Insert("LEFT");
            c.Insert("LEFT");
            c.Insert("LEFT");
            // Five LEFT steps from the end of "World" reach its start, and BACK there removes the
            // line break.
            c.Insert("BACK");
            Assert.Equal("HelloWorld", c.els[0].equation);
            Assert.True(c.els[0].Height < line);
            c.Insert("\r");
            Type(c, "!");
            c.Insert("UP");
            c.Insert("DELETE");
            // After Enter and '!', the cursor sits at column 1. UP keeps column 1 in "Hello", so
            // DELETE removes the 'e'.
            Assert.Equal("Hllo\r!World", c.els[0].equation);
            // a space in a one-token equation makes a text block of it
            c = Sheet();
            Type(c, "x ");
            Assert.Equal(ElType.Txt, c.els[0].et);
            Assert.Equal("x ", c.els[0].equation);
            // the argument separator typed in a text block stays as typed
            c = Sheet();
            c.Insert("INSERTTEXT");
            Type(c, "a" + CanvasControl.fun + "b");
            Assert.Equal("a" + CanvasControl.fun + "b", c.els[0].equation);
        }

        [Fact]
        public void ClipboardFormats()
        {
            // Text must have id 1, id 13 must name UnicodeText, an unknown name must throw, and
            // SetData must replace earlier data of the same format.
            Assert.Equal(1, DataFormats.GetFormat(DataFormats.Text).Id);
            Assert.Equal("UnicodeText", DataFormats.GetFormat(13).Name);
            Assert.Throws<Exception>(() => DataFormats.GetFormat("NoSuch"));
            DataObject o = new DataObject(DataFormats.Text, "abc");
            Assert.Equal("abc", o.GetData(DataFormats.Text));
            o.SetData(DataFormats.Text, "def");
            Assert.Equal("def", o.GetData(DataFormats.Text));
        }

        [Fact]
        public void BitmapExportWritesAReadableBmp()
        {
            Bitmap b = new Bitmap(5, 3);
            // The bottom-right pixel is the one read back, so it lands in its own place only if
            // rows and columns come back in order.
            b.SetPixel(4, 2, Color.Red);
            string path = System.IO.Path.GetTempFileName();
            BitmapSaver.SaveBitmapToFile(b, path);
            using (Bitmap r = new Bitmap(path))
                Assert.Equal(Color.Red.ToArgb(), r.GetPixel(4, 2).ToArgb());
        }
    }
}
