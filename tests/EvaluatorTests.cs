using Xunit;

namespace BelreRex.Tests
{
    public class EvaluatorTests
    {
        static EvaluatorTests()
        {
            new CanvasControl().LangSel("EN", "EURO");
        }

        // As CanvasControl.Calculate does: the tokens of the drawn equation go to the evaluator.
        internal static string Eval(string text, FractionType ft = FractionType.Fraction, bool symbolic = false,
            SysSettings sysset = SysSettings.None, params Parametr[] pars)
        {
            Visual vis = new Visual();
            vis.Init(text);
            Decision dec = new Decision();
            ParamWizard pw = new ParamWizard(pars);
            return symbolic ? dec.Symbolic(vis.img, pw, FractionType.Auto, 4, 70, AnswerType.All, sysset, CornerType.Rad)
                : dec.Numeric(vis.img, pw, ft, 4, 70, AnswerType.All, sysset, CornerType.Rad);
        }

        [Theory]
        [InlineData("1+2*3", "7")]
        [InlineData("(1+i)*(1-i)", "2")]
        [InlineData("sqr{-4}", "sys{2*i;-2*i;2;1}")]
        [InlineData("det{mat{1;2;3;4;2;2}}", "-2")]
        [InlineData("invert{mat{1;2;3;4;2;2}}", "mat{-2;1;{3}/{2};-{1}/{2};2;2}")]
        [InlineData("sum{i;i;1;4}", "10")]
        [InlineData("product{i;i;1;4}", "24")]
        [InlineData("sum{i;i;-2;2}", "0")]
        [InlineData("sum{i*i;i;-2;1}", "6")]
        [InlineData("sum{i;i;4;1}", "10")]
        [InlineData("product{i;i;3;1}", "6")]
        [InlineData("sin{0}+ln{e}+log{8;2}+5!", "124")]
        [InlineData("a2t{1+i}", "{7071}/{5000}*(cos{{3927}/{5000}}+i*sin{{3927}/{5000}})")]
        public void NumericAnswer(string text, string answer)
        {
            Assert.Equal(answer, Eval(text));
        }

        [Fact]
        public void FractionOptionChoosesExactOrDecimal()
        {
            Assert.Equal("{1}/{2}", Eval("1/3+1/6", FractionType.Fraction));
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
        }

        [Fact]
        public void UniqueSetDropsRepeats()
        {
            Assert.Equal("sys{1;1;2;1}", Eval("1±0"));
            Assert.Equal("1", Eval("1±0", sysset: SysSettings.Unique));
        }

        [Fact]
        public void ErrorsComeBackAsMessages()
        {
            Assert.Equal("err{" + CanvasControl.Lang[0] + "}", Eval("#+1"));
            Assert.Equal("err{" + CanvasControl.Lang[54] + "}", Eval(string.Join("*", System.Linq.Enumerable.Repeat("2^{100}", 23))));
        }

        [Fact]
        public void SuperLongArithmetic()
        {
            SuperLong big = new SuperLong("123456789012345678901234567890", 10);
            Assert.Equal("15241578753238836750495351562536198787501905199875019052100", (big * big).ToString());
            Assert.Equal(big.ToString(), (big * big).sqrt().ToString());
            Assert.Throws<System.Exception>(() => new SuperLong("12x", 10));
        }
    }
}
