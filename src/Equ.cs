/*
 * Evaluates postfix token lists numerically. Equ.EquDecision pushes each operand as a one-element
 * Sys onto the finish stack and passes every other token to DecisionPostfix. DecisionPostfix reads
 * its arguments from the top rev entries and writes the result into the lowest of them, and
 * EquDecision then lowers the depth by rev minus one so that slot becomes the top. GraphType is a
 * separate multi-valued number: it holds several alternative values, its binary operators combine
 * every pair, and its unary functions overwrite the values in place.
 */
using System;

namespace BelreRex
{
    /// <summary>
    /// Each entry of nums is one candidate value stored as a GraphDrob fraction; the default is a
    /// single 0/1.
    /// </summary>
    public class GraphType
    {
        public GraphDrob[] nums;

        public GraphType()
            : this(new GraphDrob[] { new GraphDrob(0, 1) })
        {
        }

        public GraphType(double value)
            : this(new double[] { value })
        {
        }

        /// <summary>
        /// Wraps each double as a fraction over 1. The operators pass a zero-filled array here only
        /// to size their result.
        /// </summary>
        public GraphType(double[] nums)
        {
            this.nums = new GraphDrob[nums.Length];
            for (int i = 0; i < nums.Length; i++)
                this.nums[i] = new GraphDrob(nums[i], 1);
        }

        public GraphType(GraphDrob[] nums)
        {
            this.nums = nums;
        }

        /// <summary>
        /// An int becomes a single value over 1.
        /// </summary>
        public static implicit operator GraphType(int value)
        {
            return new GraphType(new GraphDrob[] { new GraphDrob(value, 1) });
        }

        /// <summary>
        /// Every pair of values is combined, with c2 in the outer loop and c1 in the inner: {1, 2}
        /// + {10, 20} gives {11, 12, 21, 22}. The counts multiply, so chained operations grow the
        /// list quickly.
        /// </summary>
        public static GraphType operator +(GraphType c1, GraphType c2)
        {
            GraphType res = new GraphType(new double[c1.nums.Length * c2.nums.Length]);
            int k = 0;
            for (int i = 0; i < c2.nums.Length; i++)
                for (int j = 0; j < c1.nums.Length; j++)
                    res.nums[k++] = c1.nums[j] + c2.nums[i];
            return res;
        }

        /// <summary>
        /// Same pairing and ordering as +.
        /// </summary>
        public static GraphType operator -(GraphType c1, GraphType c2)
        {
            GraphType res = new GraphType(new double[c1.nums.Length * c2.nums.Length]);
            int k = 0;
            for (int i = 0; i < c2.nums.Length; i++)
                for (int j = 0; j < c1.nums.Length; j++)
                    res.nums[k++] = c1.nums[j] - c2.nums[i];
            return res;
        }

        /// <summary>
        /// Same pairing and ordering as +.
        /// </summary>
        public static GraphType operator *(GraphType c1, GraphType c2)
        {
            GraphType res = new GraphType(new double[c1.nums.Length * c2.nums.Length]);
            int k = 0;
            for (int i = 0; i < c2.nums.Length; i++)
                for (int j = 0; j < c1.nums.Length; j++)
                    res.nums[k++] = c1.nums[j] * c2.nums[i];
            return res;
        }

        /// <summary>
        /// Same pairing and ordering as +.
        /// </summary>
        public static GraphType operator /(GraphType c1, GraphType c2)
        {
            GraphType res = new GraphType(new double[c1.nums.Length * c2.nums.Length]);
            int k = 0;
            for (int i = 0; i < c2.nums.Length; i++)
                for (int j = 0; j < c1.nums.Length; j++)
                    res.nums[k++] = c1.nums[j] / c2.nums[i];
            return res;
        }

        /// <summary>
        /// Raises each base in c1 to each exponent in c2, in the same order as +, giving one value
        /// per pair. An infinite numerator in either the base or the exponent gives NaN.
        /// </summary>
        public static GraphType operator ^(GraphType c1, GraphType c2)
        {
            GraphType[] res = new GraphType[c1.nums.Length * c2.nums.Length];
            int k = 0;
            for (int i = 0; i < c2.nums.Length; i++)
                for (int j = 0; j < c1.nums.Length; j++)
                {
                    if (double.IsInfinity(c1.nums[j].numerator) || double.IsInfinity(c2.nums[i].numerator))
                        res[k] = new GraphType(new double[] { double.NaN });
                    else
                    {
                        // A negative exponent is made positive by replacing the base with its
                        // reciprocal. b and p are this pair's own copies, so the operands stay
                        // as they were for the other pairs and for the caller.
                        GraphDrob b = c1.nums[j], p = c2.nums[i];
                        if (p.numerator < 0)
                        {
                            b = 1 / b;
                            p = -p;
                        }
                        // An exponent whose numerator and denominator are both large, such as
                        // 1234/567, is replaced by its decimal value rounded to four places over
                        // 1.
                        while ((p.numerator > 100 && p.denumerator > 10) || (p.denumerator > 100 && p.numerator > 10))
                            p = new GraphDrob(Math.Round(p.ToDouble(), 4), 1);
                        // The numerator is applied as an ordinary power first, which leaves only
                        // the root by the denominator: for 8^(2/3), b becomes 64 before the
                        // cube-root step.
                        if (p.numerator != 1)
                            b = new GraphDrob(Math.Pow(b.ToDouble(), p.numerator), 1);
                        // A zero denominator turns the base into 1/0; since 0 % 2 is 0, the
                        // even-root branch then handles it.
                        if (p.denumerator == 0)
                        {
                            b = new GraphDrob(b);
                            b.numerator = 1;
                            b.denumerator = 0;
                        }
                        // Even roots are taken only for a non-negative base numerator and
                        // otherwise give NaN. For an odd denominator d and a negative base, the
                        // factor cos((π + 2π·(int)(d/2))/d) equals cos(π) = -1; for d = 3 it is (π
                        // + 2π)/3 = π, so the magnitude term is negated.
                        if (p.denumerator % 2 == 0)
                            if (b.numerator >= 0)
                                res[k] = new GraphType(new double[] { Math.Pow(b.ToDouble(), 1 / p.denumerator) });
                            else
                                res[k] = new GraphType(new double[] { double.NaN });
                        else if (p.denumerator != 1)
                            if (b.ToDouble() >= 0)
                                res[k] = new GraphType(new double[] { Math.Pow(Math.Abs(b.ToDouble()), 1 / p.denumerator) });
                            else
                                res[k] = new GraphType(new double[] { Math.Pow(Math.Abs(b.ToDouble()), 1 / p.denumerator) * Math.Cos((Math.PI + 2 * Math.PI * (int)(p.denumerator / 2)) / p.denumerator) });
                        else
                            res[k] = new GraphType(new GraphDrob[] { b });
                    }

                    k++;
                }

            // Keeps the single value from each pair's result, so k values in all.
            GraphType result = new GraphType(new double[k]);

            for (int i = 0; i < k; i++)
                result.nums[i] = res[i].nums[0];

            return result;
        }

        /// <summary>
        /// This and the unary functions below overwrite nums in place and return this, so the
        /// operand object itself changes. Arg treats each value as real: 0 for a non-negative value
        /// and π for a negative one.
        /// </summary>
        public GraphType Arg()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = nums[i].ToDouble() >= 0 ? 0 : Math.PI;
            return this;
        }

        public GraphType Sin()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Sin(nums[i].ToDouble());
            return this;
        }

        public GraphType Cos()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Cos(nums[i].ToDouble());
            return this;
        }

        public GraphType Tan()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Tan(nums[i].ToDouble());
            return this;
        }

        /// <summary>
        /// Reciprocal of the tangent; a zero tangent gives an infinity from double division.
        /// </summary>
        public GraphType Cot()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = 1 / Math.Tan(nums[i].ToDouble());
            return this;
        }

        public GraphType ASin()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Asin(nums[i].ToDouble());
            return this;
        }

        public GraphType ACos()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Acos(nums[i].ToDouble());
            return this;
        }

        public GraphType ATan()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Atan(nums[i].ToDouble());
            return this;
        }

        /// <summary>
        /// π/2 minus the arctangent, so results lie between 0 and π.
        /// </summary>
        public GraphType ACot()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.PI / 2 - Math.Atan(nums[i].ToDouble());
            return this;
        }

        public GraphType SinH()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Sinh(nums[i].ToDouble());
            return this;
        }

        public GraphType CosH()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Cosh(nums[i].ToDouble());
            return this;
        }

        public GraphType TanH()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Tanh(nums[i].ToDouble());
            return this;
        }

        public GraphType Ln()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Log(nums[i].ToDouble());
            return this;
        }

        public GraphType Lg()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Log10(nums[i].ToDouble());
            return this;
        }

        /// <summary>
        /// Logarithm of each value in the base at the same index of value, so value needs at least
        /// as many entries as this.
        /// </summary>
        public GraphType Log(GraphType value)
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Log(nums[i].ToDouble()) / Math.Log(value.nums[i].ToDouble());
            return this;
        }

        public GraphType Abs()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Abs(nums[i].ToDouble());
            return this;
        }

        public GraphType Exp()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Exp(nums[i].ToDouble());
            return this;
        }

        public GraphType Sign()
        {
            for (int i = 0; i < nums.Length; i++)
                nums[i] = Math.Sign(nums[i].ToDouble());
            return this;
        }

        /// <summary>
        /// Values are joined with '¦', and TrimEnd removes the trailing separator.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            for (int i = 0; i < nums.Length; i++)
                str += nums[i].ToString() + "¦";
            return str.TrimEnd('¦');
        }
    }

    /// <summary>
    /// image is the token list, finish the stack of Sys values and finishNum its depth. EquDecision
    /// resets all three, so an instance serves one evaluation at a time.
    /// </summary>
    public class Equ
    {
        EquImage[] image;
        Sys[] finish;
        int finishNum;
        int i;

        public Equ()
        {
        }

        /// <summary>
        /// Получает равнение в постфиксной мат. форме полученное методом EquQueue и вычисляет его.
        /// </summary>
        /// <param name="value">
        /// Элемент типа EquImage из записи в постфиксной форме.
        /// </param>
        private void DecisionPostfix(EquImage value)
        {
            // Binary operators combine finish[finishNum - 2] with the top and leave the result in
            // the lower slot; '!' works on the top alone. The caller then drops the consumed slots
            // by lowering finishNum by rev - 1.
            if (value.type == EquType.Operator)
                if (value.equ == "+")
                    finish[finishNum - 2] += finish[finishNum - 1];
                else if (value.equ == "-")
                    finish[finishNum - 2] -= finish[finishNum - 1];
                else if (value.equ == "±")
                {
                    // ± builds one Sys from the right operand's matrices followed by their
                    // negations and adds it to the left operand: right values {3} give an added
                    // Sys of {3, -3}.
                    Matrix[] temp = new Matrix[finish[finishNum - 1].matrix.Length * 2];
                    for (int i = 0; i < finish[finishNum - 1].matrix.Length; i++)
                        temp[i] = finish[finishNum - 1].matrix[i];
                    for (int i = finish[finishNum - 1].matrix.Length, j = 0; i < finish[finishNum - 1].matrix.Length * 2; i++, j++)
                        temp[i] = 0 - finish[finishNum - 1].matrix[j];
                    finish[finishNum - 2] += new Sys(temp);
                }
                else if (value.equ == "%")
                {
                    // Same as ± but with the negated values first: {3} becomes {-3, 3}.
                    Matrix[] temp = new Matrix[finish[finishNum - 1].matrix.Length * 2];
                    for (int i = 0; i < finish[finishNum - 1].matrix.Length; i++)
                        temp[i] = 0 - finish[finishNum - 1].matrix[i];
                    for (int i = finish[finishNum - 1].matrix.Length, j = 0; i < finish[finishNum - 1].matrix.Length * 2; i++, j++)
                        temp[i] = finish[finishNum - 1].matrix[j];
                    finish[finishNum - 2] += new Sys(temp);
                }
                else if (value.equ == "*")
                    finish[finishNum - 2] *= finish[finishNum - 1];
                else if (value.equ == "†")
                    finish[finishNum - 2] = finish[finishNum - 2].VectorMulti(finish[finishNum - 1]);
                else if (value.equ == "/")
                    finish[finishNum - 2] /= finish[finishNum - 1];
                else if (value.equ == "^")
                    finish[finishNum - 2] ^= finish[finishNum - 1];
                else if (value.equ == "!")
                    finish[finishNum - 1] = finish[finishNum - 1].Factorial();
                else if (value.equ == "$")
                    // Передумал делать "$" деление без остатка. Просто понял какой ерундой заниматься буду, пытаясь реализовать "матричное" представление комплексного числа.
                    throw new Exception(CanvasControl.Lang[1]);
            // A function is chosen by Type entry and arity together; a known name with the wrong
            // rev falls through to the error at the end.
            if (value.type == EquType.Function)
            {
                if (value.equ == CanvasControl.Type[3] && value.rev == 1) // Ln
                    finish[finishNum - 1] = finish[finishNum - 1].Ln();
                else if (value.equ == CanvasControl.Type[4] && value.rev == 1) // Sinh
                    finish[finishNum - 1] = finish[finishNum - 1].SinH();
                else if (value.equ == CanvasControl.Type[5] && value.rev == 1) // Cosh
                    finish[finishNum - 1] = finish[finishNum - 1].CosH();
                else if (value.equ == CanvasControl.Type[6] && value.rev == 1) // Tanh
                    finish[finishNum - 1] = finish[finishNum - 1].TanH();
                else if (value.equ == CanvasControl.Type[7] && value.rev == 1) // Cotanh
                    finish[finishNum - 1] = finish[finishNum - 1].CotH();
                else if (value.equ == CanvasControl.Type[8] && value.rev == 1) // Seh
                    finish[finishNum - 1] = 1 / finish[finishNum - 1].CosH();
                else if (value.equ == CanvasControl.Type[9] && value.rev == 1) // CoSecanth
                    finish[finishNum - 1] = 1 / finish[finishNum - 1].SinH();
                else if (value.equ == CanvasControl.Type[10] && value.rev == 1) // ASinh
                    finish[finishNum - 1] = finish[finishNum - 1].ASinH();
                else if (value.equ == CanvasControl.Type[11] && value.rev == 1) // ACosh
                    finish[finishNum - 1] = finish[finishNum - 1].ACosH();
                else if (value.equ == CanvasControl.Type[12] && value.rev == 1) // ATanh
                    finish[finishNum - 1] = finish[finishNum - 1].ATanH();
                else if (value.equ == CanvasControl.Type[13] && value.rev == 1) // ACotanh
                    finish[finishNum - 1] = finish[finishNum - 1].ACotH();
                else if (value.equ == CanvasControl.Type[14] && value.rev == 1) // Signum
                    finish[finishNum - 1] = finish[finishNum - 1].Sign();
                else if (value.equ == CanvasControl.Type[15] && value.rev == 1) // ASin
                    finish[finishNum - 1] = finish[finishNum - 1].ASin();
                else if (value.equ == CanvasControl.Type[16] && value.rev == 1) // ACos
                    finish[finishNum - 1] = finish[finishNum - 1].ACos();
                else if (value.equ == CanvasControl.Type[17] && value.rev == 1) // ATan
                    finish[finishNum - 1] = finish[finishNum - 1].ATan();
                else if (value.equ == CanvasControl.Type[18] && value.rev == 1) // ACot
                    finish[finishNum - 1] = finish[finishNum - 1].ACot();
                else if (value.equ == CanvasControl.Type[19] && value.rev == 1) // Sin
                    finish[finishNum - 1] = finish[finishNum - 1].Sin();
                else if (value.equ == CanvasControl.Type[20] && value.rev == 1) // Cos
                    finish[finishNum - 1] = finish[finishNum - 1].Cos();
                else if (value.equ == CanvasControl.Type[21] && value.rev == 1) // Tan
                    finish[finishNum - 1] = finish[finishNum - 1].Tan();
                else if (value.equ == CanvasControl.Type[22] && value.rev == 1) // Cot
                    finish[finishNum - 1] = finish[finishNum - 1].Cot();
                else if (value.equ == CanvasControl.Type[23] && value.rev == 1) // Se
                    finish[finishNum - 1] = 1 / finish[finishNum - 1].Cos();
                else if (value.equ == CanvasControl.Type[24] && value.rev == 1) // CoSecant
                    finish[finishNum - 1] = 1 / finish[finishNum - 1].Sin();
                else if (value.equ == CanvasControl.Type[25] && value.rev == 1) // Lg
                    finish[finishNum - 1] = finish[finishNum - 1].Log(10);
                else if (value.equ == CanvasControl.Type[26] && value.rev == 2) // Log
                    finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
                else if (value.equ == CanvasControl.Type[27] && value.rev == 2) // % - процент
                    finish[finishNum - 2] = finish[finishNum - 2] * finish[finishNum - 1] / 100;
                else if (value.equ == CanvasControl.Type[28] && value.rev == 1) // Sqrt кв. корень
                    finish[finishNum - 1] = finish[finishNum - 1] ^ (new Sys(new Matrix[] { new Matrix(new Drob(1, 2)) }));
                else if (value.equ == CanvasControl.Type[29] && value.rev == 2) // Корень n-й степени
                    finish[finishNum - 2] = finish[finishNum - 2] ^ (1 / finish[finishNum - 1]);
                else if (value.equ == CanvasControl.Type[30] && value.rev == 1) // Tr следа
                    finish[finishNum - 1] = finish[finishNum - 1].Trace();
                else if (value.equ == CanvasControl.Type[31] && value.rev == 1) // Модуля
                    finish[finishNum - 1] = finish[finishNum - 1].Abs();
                else if (value.equ == CanvasControl.Type[32] && value.rev == 1) // Det определителя матрицы.
                    finish[finishNum - 1] = finish[finishNum - 1].Determinant();
                else if (value.equ == CanvasControl.Type[33] && value.rev == 1) // Rg ранга матрицы.
                    finish[finishNum - 1] = finish[finishNum - 1].Rank();
                else if (value.equ == CanvasControl.Type[34] && value.rev == 1) // Invert обратной матрицы
                    finish[finishNum - 1] = 1 / finish[finishNum - 1];
                else if (value.equ == CanvasControl.Type[35] && value.rev == 1) // Transponent транспонированной матрицы.
                    finish[finishNum - 1] = finish[finishNum - 1].ToTransponent();
                else if (value.equ == CanvasControl.Type[36] && value.rev == 1) // Arg аргумента вектора.
                    finish[finishNum - 1] = finish[finishNum - 1].Arg();
                else if (value.equ == CanvasControl.Type[37] && value.rev == 3) // Minor минора.
                    finish[finishNum - 3] = finish[finishNum - 3].VMinor(Convert.ToInt16(finish[finishNum - 2].ToString()), Convert.ToInt16(finish[finishNum - 1].ToString()));
                else if (value.equ == CanvasControl.Type[38] && value.rev == 3)
                    finish[finishNum - 3] = finish[finishNum - 3].Minor(Convert.ToInt16(finish[finishNum - 2].ToString()), Convert.ToInt16(finish[finishNum - 1].ToString()));
                else if (value.equ == CanvasControl.Type[39] && value.rev == 3) // Alg
                    finish[finishNum - 3] = finish[finishNum - 3].Alg(Convert.ToInt16(finish[finishNum - 2].ToString()), Convert.ToInt16(finish[finishNum - 1].ToString()));
                else if (value.equ == CanvasControl.Type[51] && value.rev == 1) // Xy2pol из X, Y в Arg и Abs
                    finish[finishNum - 1] = finish[finishNum - 1].xy2pol();
                else if (value.equ == CanvasControl.Type[51] && value.rev == 2) // Xy2pola из X, Y в Arg и Abs
                    finish[finishNum - 2] = finish[finishNum - 2].xy2pol(finish[finishNum - 1]);
                else if (value.equ == CanvasControl.Type[52] && value.rev == 2) // Pol2xy из Arg и Abs в X, Y
                    finish[finishNum - 2] = finish[finishNum - 2].pol2xy(finish[finishNum - 1]);
                else if (value.equ == CanvasControl.Type[46] && value.rev == 2) // Row получить строку или столбец матрицы.
                    finish[finishNum - 2] = finish[finishNum - 2].Row(Convert.ToInt16(finish[finishNum - 1].ToString()));
                else if (value.equ == CanvasControl.Type[47] && value.rev == 2) // Col Column столбец
                    finish[finishNum - 2] = finish[finishNum - 2].Col(Convert.ToInt16(finish[finishNum - 1].ToString()));
                else if (value.equ == CanvasControl.Type[48] && value.rev == 3) // El element элемент
                    finish[finishNum - 3] = finish[finishNum - 3].El(Convert.ToInt16(finish[finishNum - 2].ToString()), Convert.ToInt16(finish[finishNum - 1].ToString()));
                else if (value.equ == CanvasControl.Type[49] && value.rev == 1) // Rows строки
                    finish[finishNum - 1] = finish[finishNum - 1].Rows();
                else if (value.equ == CanvasControl.Type[50] && value.rev == 1) // Cols столбцы
                    finish[finishNum - 1] = finish[finishNum - 1].Cols();
                else if (value.equ == CanvasControl.Type[55] && value.rev == 1) // вещ
                    finish[finishNum - 1] = finish[finishNum - 1].Re();
                else if (value.equ == CanvasControl.Type[56] && value.rev == 1) // мнимая
                    finish[finishNum - 1] = finish[finishNum - 1].Im();
                //...............................Матричные функции
                // Задаём матрицу
                else if (value.equ == CanvasControl.Type[40] && value.rev >= 3 &&
                    value.rev == Convert.ToInt16(finish[finishNum - 2].matrix[0].unit[0, 0].Re.numerator.ToString()) *
                    Convert.ToInt16(finish[finishNum - 1].matrix[0].unit[0, 0].Re.numerator.ToString()) + 2)
                {
                    // Type[40] builds an m×n matrix from the m·n single-element entries below the
                    // two sizes m and n at the top, and its rev must be m·n + 2. When the two
                    // sizes multiply to 1, nothing is built and the lone element stays in the
                    // lowest slot as the result.
                    if (!(finish[finishNum - 1].matrix[0] * finish[finishNum - 2].matrix[0] == 1))
                    {
                        int m = Convert.ToInt16(finish[finishNum - 2].matrix[0].unit[0, 0].Re.numerator.ToString());
                        int n = Convert.ToInt16(finish[finishNum - 1].matrix[0].unit[0, 0].Re.numerator.ToString());
                        // The slot at finishNum, just above the top, holds the matrix while it is
                        // filled. It exists because finishNum cannot exceed the index of the
                        // current token, and the stack has one slot per token.
                        finish[finishNum] = new Sys(new Matrix[] { new Matrix(new Complex[m, n]) });
                        for (int i = 0; i < n; i++)
                            for (int j = 0; j < m; j++)
                            {
                                // Entries are read row by row from base finishNum - (m·n + 2):
                                // with m 2 and n 3, row 1, column 2 is entry 1·3 + 2 = 5 after the
                                // base.
                                int k = j * n + i + finishNum - (m * n + 2);

                                if (finish[k].matrix[0].unit.GetLength(0) * finish[k].matrix[0].unit.GetLength(1) != 1)
                                    throw new Exception(CanvasControl.Lang[73]);

                                // Only the first matrix of each entry is used.
                                finish[finishNum].matrix[0].unit[j, i] = finish[k].matrix[0].unit[0, 0];
                            }
                        // The result goes into the lowest argument slot, which becomes the top
                        // after EquDecision drops m·n + 1 entries.
                        finish[finishNum - (m * n + 2)] = finish[finishNum];
                    }
                }
                else if (value.equ == CanvasControl.Type[41] && value.rev >= 3 &&
                    value.rev == Convert.ToInt16(finish[finishNum - 2].matrix[0].unit[0, 0].Re.numerator.ToString()) + 2)
                {
                    // Type[41] joins the matrices of its m entries into one Sys in order, with rev
                    // m + 2 and m read from the second slot from the top. When the top two values
                    // multiply to 1, the first entry stays as the result.
                    if (!(finish[finishNum - 1].matrix[0] * finish[finishNum - 2].matrix[0] == 1))

                    {
                        int m = Convert.ToInt16(finish[finishNum - 2].matrix[0].unit[0, 0].Re.numerator.ToString());

                        // n counts the matrices across all entries so the joined Sys can be sized
                        // before it is filled.
                        int n = 0;
                        int k = 0;
                        for (int i = 0; i < m; i++)
                            for (int j = 0; j < finish[i + finishNum - (m + 2)].matrix.Length; j++)
                                n++;

                        finish[finishNum] = new Sys(new Matrix[n]);
                        for (int i = 0; i < m; i++)
                            for (int j = 0; j < finish[i + finishNum - (m + 2)].matrix.Length; j++)
                                finish[finishNum].matrix[k++] = finish[i + finishNum - (m + 2)].matrix[j];
                        finish[finishNum - (m + 2)] = finish[finishNum];
                    }
                }
                else
                {
                    // Builds a usage hint such as name(#;#;#) for rev 3, followed by the localized
                    // message.
                    string s = "#";
                    for (int i = 1; i < value.rev; i++)
                        s += ";#";
                    throw new Exception(value.equ + "(" + s + ")" + CanvasControl.Lang[42]);
                }
            }
        }

        /// <summary>
        /// Operands are pushed as 1×1 Sys values; every other token is applied and the depth drops
        /// by rev - 1. The rewrites of @, e and pi are stored in the caller's array, so evaluating
        /// the same tokens again sees numbers.
        /// </summary>
        public string EquDecision(EquImage[] value)
        {
            image = value;
            finish = new Sys[image.Length];
            finishNum = 0;

            for (i = 0; i < image.Length; i++)
                if (image[i].type == EquType.Operand)
                {
                    // @ is read as 0, and e and pi become the text of the double constants in the
                    // current culture's number format.
                    if (image[i].equ == "@")
                        image[i].equ = "0";
                    if (image[i].equ == "e")
                        image[i].equ = Math.E.ToString();
                    else if (image[i].equ == "pi")
                        image[i].equ = Math.PI.ToString();
                    if (!IsNumber.Check(image[i].equ))
                    {
                        // '#' gets its own message; any other unknown name is reported with the
                        // name placed in front.
                        if (image[i].equ == "#")
                            throw new Exception(CanvasControl.Lang[0]);
                        else
                            throw new Exception(image[i].equ + CanvasControl.Lang[2]);
                    }
                    else
                        finish[finishNum++] = new Sys(new Matrix[] { new Matrix(new Complex[,] { { image[i].equ == "i" ? new Complex("0", "1") : new Complex(image[i].equ, "0") } }) });
                }
                else
                {
                    DecisionPostfix(image[i]);
                    finishNum -= image[i].rev - 1;
                }
            // For a well-formed expression exactly one entry remains, at index 0.
            return finish[0].ToString();
        }
    }
}
