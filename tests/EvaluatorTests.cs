/*
 * Drives the evaluator the way the worksheet does: text is parsed with Visual, its image goes to
 * Decision, and the returned answer strings are compared. Symbolic cases run on a separate thread
 * with a time limit. The last tests check SuperLong and Matrix directly.
 */
using Xunit;

namespace BelreRex.Tests
{
    public class EvaluatorTests
    {
        static EvaluatorTests()
        {
            // LangSel fills the static message tables that the expected error strings read, so one
            // call before the tests is enough.
            new CanvasControl().LangSel("EN", "EURO");
        }

        // As CanvasControl.Calculate does: the tokens of the drawn equation go to the evaluator.
        internal static string Eval(string text, FractionType ft = FractionType.Fraction, bool symbolic = false,
            SysSettings sysset = SysSettings.None, AnswerType answer = AnswerType.All, params Parametr[] pars)
        {
            Visual vis = new Visual();
            vis.Init(text);
            Decision dec = new Decision();
            ParamWizard pw = new ParamWizard(pars);
            // The symbolic path always uses FractionType.Auto, so ft matters only for Numeric.
            return symbolic ? dec.Symbolic(vis.img, pw, FractionType.Auto, 4, 70, answer, sysset, CornerType.Rad)
                : dec.Numeric(vis.img, pw, ft, 4, 70, answer, sysset, CornerType.Rad);
        }

        /// <summary>
        /// Worked values: sum{i*i;i;-2;1} is 4+1+0+1 = 6, and bounds given high to low cover the
        /// same range. 0 + 1 + 3 + 120 = 124. In rank, the trailing 2;3 make two rows of three, the
        /// second twice the first. a2t and arg give sqrt 2, pi/4 and -3pi/4 rounded to four places.
        /// </summary>
        [Theory]
        [InlineData("1+2*3", "7")]
        [InlineData("(1+i)*(1-i)", "2")]
        [InlineData("sqr{-4}", "sys{2*i;-2*i;2;1}")]
        [InlineData("det{mat{1;2;3;4;2;2}}", "-2")]
        [InlineData("rank{mat{0;1;2;0;2;4;2;3}}", "1")]
        [InlineData("abs{mat{i;0;2;1}}", "1")]
        [InlineData("invert{mat{1;2;3;4;2;2}}", "mat{-2;1;{3}/{2};-{1}/{2};2;2}")]
        [InlineData("sum{i;i;1;4}", "10")]
        [InlineData("product{i;i;1;4}", "24")]
        [InlineData("sum{i;i;-2;2}", "0")]
        [InlineData("sum{i*i;i;-2;1}", "6")]
        [InlineData("sum{i;i;4;1}", "10")]
        [InlineData("product{i;i;3;1}", "6")]
        [InlineData("sin{0}+ln{e}+log{8;2}+5!", "124")]
        [InlineData("a2t{1+i}", "{7071}/{5000}*(cos{{3927}/{5000}}+i*sin{{3927}/{5000}})")]
        [InlineData("arg{-1-i}", "-{11781}/{5000}")]
        public void NumericAnswer(string text, string answer)
        {
            Assert.Equal(answer, Eval(text));
        }

        [Fact]
        public void FractionOptionChoosesExactOrDecimal()
        {
            Assert.Equal("{1}/{2}", Eval("1/3+1/6", FractionType.Fraction));
            // The decimal separator may come out as a comma, so it is turned into a point before
            // comparing.
            Assert.Equal("0.5", Eval("1/3+1/6", FractionType.None).Replace(',', '.'));
        }

        [Theory]
        [InlineData("diff{x^2;x}", "2*x")]
        [InlineData("2*x*3", "6*x")]
        [InlineData("3+4*i", "3+4*i")]
        [InlineData("i/2", "{1}/{2}*i")]
        [InlineData("0.5*i", "{1}/{2}*i")]
        [InlineData("1/(2*i)", "{1}/{2*i}")]
        [InlineData("(2*x)/(4*i)", "{x}/{2*i}")]
        public void SymbolicAnswer(string text, string answer)
        {
            // Folds that undo each other never return: the answer must come within a time limit.
            string result = null;
            System.Threading.Thread t = new System.Threading.Thread(() => result = Eval(text, symbolic: true));
            // A background thread cannot keep the test process alive if it never returns.
            t.IsBackground = true;
            t.Start();
            Assert.True(t.Join(10000), "no answer within 10 s");
            Assert.Equal(answer, result);
        }

        [Fact]
        public void GraphFillsPixelRows()
        {
            string rows = Eval("graph{sin{x};-5;5;-1;1;20;10;0;1}");
            Assert.EndsWith(";1}", rows);
            Assert.Equal(21, rows.Split('|').Length);
            // each member of a set is its own curve, as if plotted alone
            string[] Rows(string f) => Eval("graph{" + f + ";-3;3;-8;8;16;8;0;1}").Split('|');
            string[] cube = Rows("x^3"), line = Rows("x"), both = Rows("x^(2±1)");
            string[] plus = Rows("(x+1)^(-1)"), minus = Rows("(x-1)^(-1)"), inverse = Rows("(x±1)^(-1)");
            for (int k = 0; k < both.Length - 1; k++)
            {
                // x^(2±1) must equal the x^3 and x^1 plots joined by '¦' in every compared piece.
                Assert.Equal(cube[k] + "¦" + line[k], both[k]);
                Assert.Equal(plus[k] + "¦" + minus[k], inverse[k]);
            }
        }

        [Fact]
        public void SetOptionsFilterMembers()
        {
            // 1±0 yields 1 twice, and Unique merges equal members. In the Single case the bases
            // are 12 and -4: sqrt 12 is about 3.4641, and -4 has only the roots ±2i.
            Assert.Equal("sys{1;1;2;1}", Eval("1±0"));
            Assert.Equal("1", Eval("1±0", sysset: SysSettings.Unique));
            // Single keeps one root of each base, a non-real one where no root is real
            Assert.Equal("sys{{34641}/{10000};2*i;2;1}", Eval("(4±8)^(1/2)", answer: AnswerType.Single));
        }

        [Fact]
        public void FunctionDefinitionsTakeTheirArguments()
        {
            Visual body = new Visual();
            body.Init("x*y");
            // The body is stored with its parameter names in order, so f(3;2) binds x to 3 and y
            // to 2, giving 6.
            Parametr f = new Parametr("f", body.img, new[] { "x", "y" });
            // an argument named like a later parameter is not replaced again
            Assert.Equal("y*2", Eval("f(y;2)", symbolic: true, pars: f));
            // an empty slot among the definitions is passed over
            Assert.Equal("6", Eval("f(3;2)", pars: new[] { null, f }));
        }

        [Fact]
        public void ErrorsComeBackAsMessages()
        {
            // A lone '#' operand gives Lang[0]; errors come back as err{...} strings, not
            // exceptions.
            Assert.Equal("err{" + CanvasControl.Lang[0] + "}", Eval("#+1"));
            // Twenty-three factors of 2^100 make 2^2300, which needs 288 bytes, that is 72 words,
            // more than 70.
            Assert.Equal("err{" + CanvasControl.Lang[54] + "}", Eval(string.Join("*", System.Linq.Enumerable.Repeat("2^{100}", 23))));
        }

        [Fact]
        public void SuperLongArithmetic()
        {
            SuperLong big = new SuperLong("123456789012345678901234567890", 10);
            Assert.Equal("15241578753238836750495351562536198787501905199875019052100", (big * big).ToString());
            // The Newton root of an exact square returns the original number exactly.
            Assert.Equal(big.ToString(), (big * big).sqrt().ToString());
            Assert.Throws<System.Exception>(() => new SuperLong("12x", 10));
        }

        [Fact]
        public void DeterminantCanBeAskedAgain()
        {
            Matrix m = new Matrix(new Complex[,] { { new Complex(1, 0), new Complex(2, 0) }, { new Complex(3, 0), new Complex(4, 0) } });
            // The first result is discarded; the second must still be -2, so asking must leave the
            // matrix as it was.
            m.Determinant();
            Assert.Equal("-2", m.Determinant().ToString());
        }
    }
}
