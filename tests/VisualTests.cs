using System.Drawing;
using Xunit;

namespace BelreRex.Tests
{
    public class VisualTests
    {
        static VisualTests()
        {
            new CanvasControl().LangSel("EN", "EURO");
        }

        // Keys go to Visual.Action as CanvasControl.Insert passes them, the text carried between calls.
        static string Keys(Visual vis, string text, params string[] keys)
        {
            foreach (string k in keys)
                text = vis.Action(text, k).equ;
            return text;
        }

        [Theory]
        [InlineData("1+2")]
        [InlineData("-x+2")]
        [InlineData("5!")]
        [InlineData("(a+b)*c")]
        [InlineData("sin{x}")]
        [InlineData("log{8;2}")]
        [InlineData("sqr{x}")]
        [InlineData("sqrt{27;3}")]
        [InlineData("abs{x}")]
        [InlineData("trans{A}")]
        [InlineData("minor{A;1;2}")]
        [InlineData("sys{x+y;x-y;2;1}")]
        [InlineData("diff{x^2;x}")]
        [InlineData("integral{f;x;0;1}")]
        [InlineData("sum{i;i;1;4}")]
        [InlineData("product{i;i;1;4}")]
        [InlineData("graph{sin{x};-5;5;-1;1;63;63;0|10|20|30|40|50|60;1}")]
        [InlineData("a:3")]
        [InlineData("1+2=3")]
        [InlineData("x\u2014y")]
        [InlineData("{mat{1;2;3;4;2;2}}/{2}+mat{{1}/{2};2;1;2}")]
        public void EveryConstructRenders(string text)
        {
            EndVision ev = new Visual().Init(text);
            Assert.Equal(text, ev.equ.Replace("@", ""));
            Assert.True(ev.bmp.Width > 4 && ev.bmp.Height > 4);
        }

        [Fact]
        public void LayoutStacksFractionsRaisesPowersAndGridsMatrices()
        {
            int line = new Visual().Init("1+2").bmp.Height;
            Assert.True(new Visual().Init("{1}/{2}").bmp.Height > 2 * line - 2);
            Assert.True(new Visual().Init("2^{3}").bmp.Height > line);
            Bitmap m = new Visual().Init("mat{1;2;3;4;5;6;2;3}").bmp;
            Bitmap row = new Visual().Init("mat{1;2;3;4;5;6;1;6}").bmp;
            Assert.True(m.Height > row.Height && m.Width < row.Width);
            // the plot: a curve is drawn in red inside the frame
            Bitmap g = new Visual().Init("graph{x;-1;1;-1;1;63;63;63|31|0;1}").bmp;
            bool red = false;
            for (int x = 0; x < 66; x++)
                for (int y = 0; y < 66; y++)
                    red |= g.GetPixel(x, y).ToArgb() == Color.Red.ToArgb();
            Assert.True(red);
        }

        [Fact]
        public void ClickAndDragSelectTheTokensDrawnThere()
        {
            Visual vis = new Visual();
            string text = "12+345";
            Bitmap bmp = vis.Init(text).bmp;
            vis.Click(text, 2, bmp.Height / 2);
            Assert.Equal("12+3457", Keys(vis, text, "RIGHT", "RIGHT", "RIGHT", "RIGHT", "RIGHT", "RIGHT", "7"));
            text = "12+345";
            vis.Init(text);
            vis.Click(text, 2, bmp.Height / 2);
            Assert.NotNull(vis.Drag(text, bmp.Width - 3, bmp.Height / 2));
            Assert.Equal("12+345", vis.DotChoice());
            vis.Click(text, bmp.Width - 3, bmp.Height / 2);
            Assert.NotNull(vis.Drag(text, bmp.Width - 10, bmp.Height / 2));
            Assert.Equal("345", vis.DotChoice());
            Assert.Equal("12+7", Keys(vis, text, "7"));
        }

        [Fact]
        public void TypingEditsTheEquation()
        {
            Visual vis = new Visual();
            string t = Keys(vis, "", "1", "2", "+", "3");
            Assert.Equal("12+3", t);
            Assert.Equal("12+#", t = Keys(vis, t, "BACK"));
            Assert.Equal("12", t = Keys(vis, t, "BACK"));
            Assert.Equal("152", t = Keys(vis, t, "LEFT", "5"));
            Assert.Equal("12", t = Keys(vis, t, "UNDO"));
            Assert.Equal("152", t = Keys(vis, t, "REDO"));
            Assert.Equal("sin{x}", Keys(new Visual(), "", "s", "i", "n", "{", "x"));
            Assert.Equal("f(x;y)+1", Keys(new Visual(), "", "f", "(", "x", ";", "y", ")", "+", "1"));
        }

        [Fact]
        public void EditRules()
        {
            // an operator at the start of an operand goes before it, with its placeholder
            Visual vis = new Visual();
            string t = Keys(vis, "", "1", "+", "2", "LEFT", "*", "4");
            Assert.Equal("1+4*2", t);
            // a unary minus in an empty place, and a placeholder filled
            Assert.Equal("@-5", Keys(new Visual(), "", "-", "5"));
            // numerator and denominator by UP and DOWN
            vis = new Visual();
            t = Keys(vis, "", "5", "/", "2", "UP", "3", "DOWN", "4");
            Assert.Equal("{53}/{24}", t);
            // the sides of a power are braced, so RIGHT leaves the exponent and Drag selects it whole
            Assert.Equal("1+{x}^{2}*3", Keys(new Visual(), "", "1", "+", "x", "^", "2", "RIGHT", "*", "3"));
            // BACK does not break brackets; an emptied function goes whole
            vis = new Visual();
            t = Keys(vis, "", "(", "a", ")", "*", "c", "BACK", "BACK", "BACK");
            Assert.Equal("(a)", t);
            Assert.Equal("#", Keys(new Visual(), "", "f", "(", "x", "BACK", "BACK"));
            // undo past the start stays at the start
            vis = new Visual();
            t = Keys(vis, "", "7", "UNDO", "UNDO", "UNDO");
            Assert.Equal("#", t);
            Assert.Equal("7", Keys(vis, t, "REDO", "REDO"));
            // an answer goes at the end
            Assert.Equal("1+2=3", Keys(new Visual(), "1+2", "=3"));
        }

        [Fact]
        public void EditingInsideNamesOperandsAndTemplates()
        {
            // letters typed before a function name land in the order typed
            Assert.Equal("arcsin{x}", Keys(new Visual(), "", "s", "i", "n", "{", "x", "LEFT", "LEFT", "a", "r", "c"));
            // an operator inside an operand splits it at the cursor; / and ^ brace both parts
            Assert.Equal("12+34", Keys(new Visual(), "", "1", "2", "3", "4", "LEFT", "LEFT", "+"));
            Assert.Equal("{a}/{b}", Keys(new Visual(), "", "a", "b", "LEFT", "/"));
            // a template leaves the cursor on its first cell; RIGHT passes over the hidden sizes
            Visual vis = new Visual();
            string t = Keys(vis, "", "mat{#;#;#;#;2;2}", "1", "RIGHT", "2", "RIGHT", "3", "RIGHT", "4", "RIGHT", "RIGHT", "5");
            Assert.Equal("mat{1;2;3;4;2;2}$5", t);
            vis.Init(t = "mat{1;2;3;4;2;2}");
            Assert.Equal("mat{1;2;3;45;2;2}", Keys(vis, t, "LEFT", "5"));
            // an answer appended where no cursor is shown draws none
            Bitmap plain = vis.Init("a+1=4").bmp;
            vis.Init("a+1");
            Bitmap answered = vis.Action("a+1", "=4").bmp;
            Assert.Equal(plain.Size, answered.Size);
            for (int x = 0; x < plain.Width; x++)
                for (int y = 0; y < plain.Height; y++)
                    Assert.Equal(plain.GetPixel(x, y), answered.GetPixel(x, y));
        }

        [Fact]
        public void SelectionIsReplacedOrCut()
        {
            Visual vis = new Visual();
            string text = "1+23";
            Bitmap bmp = vis.Init(text).bmp;
            vis.Click(text, bmp.Width - 2, bmp.Height / 2);
            vis.Drag(text, bmp.Width - 12, bmp.Height / 2);
            Assert.Equal("23", vis.DotChoice());
            Assert.Equal("1+#", Keys(vis, text, "CUT"));
            Assert.Equal("_SM_23", System.Windows.Forms.Clipboard.GetText());
        }

        [Fact]
        public void TemplatesAndResize()
        {
            Visual vis = new Visual();
            string t = Keys(vis, "", CanvasControl.Type[1]);
            Assert.Equal("graph{#;#;#;#;#;63;63;0;1}", t);
            t = "mat{#;#;#;#;2;2}";
            Bitmap bmp = vis.Init(t).bmp;
            vis.Click(t, 3, bmp.Height / 2);
            vis.Click(t, bmp.Width - 2, bmp.Height - 2);
            // rows go by 14 px and columns by 10 px from the corner of the matrix
            EndVision ev = vis.Drag(t, 20, 45);
            Assert.Equal("mat{#;#;#;#;#;#;3;2}", ev.equ);
        }
    }
}
