/*
 * Holds a set of alternative matrix values and applies matrix operations to the whole set. Binary
 * operators pair every left member with every right member, so the set sizes multiply. The power
 * operator computes each pairing itself and sends each group through Collect, which keeps members
 * according to the shared static answer setting; it then packs the remaining entries into one
 * result. Most unary methods overwrite the members in place and return the same instance, while Re
 * and Im build new sets.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing.Drawing2D;

namespace BelreRex
{
    public class Sys
    {
        public Sys(Matrix[] matrix) { this.matrix = matrix; }
        /// <summary>
        /// Shares the other instance's array, so an in-place method such as Sin called on either
        /// instance changes both.
        /// </summary>
        public Sys(Sys value) { matrix = value.matrix; }
        public Sys(Matrix matrix) { this.matrix = new Matrix[] { matrix }; }

        // Преобразует значение типа Int в значение типа Sys.
        public static implicit operator Sys(int value)
        {
            // Wraps the number as a one-member set of a 1×1 matrix, so that scalars can meet sets
            // in the operators.
            return new Sys(new Matrix[] { new Matrix(new Complex[,] { { (Complex)value } }) });
        }

        // Преобразует значение типа Complex в значение типа Sys.
        public static implicit operator Sys(Complex value)
        {
            return new Sys(new Matrix[] { new Matrix(new Complex[,] { { value } }) });
        }

        // Перегрузка арифметических операторов для работы в sys-блоке.
        // class Sys+Sys

        public static Sys operator +(Sys c1, Sys c2)
        {
            // One slot per pairing, with the right operand in the outer loop: {a, b} + {x, y}
            // gives a+x, b+x, a+y, b+y. An empty operand gives an empty set. Subtraction,
            // multiplication and division below use the same pairing and order.
            Sys value = new Sys(new Matrix[c1.matrix.Length * c2.matrix.Length]);

            int n = 0;
            for (int i = 0; i < c2.matrix.Length; i++)
                for (int j = 0; j < c1.matrix.Length; j++)
                    value.matrix[n++] = c1.matrix[j] + c2.matrix[i];
            return value;
        }


        // class Sys-Sys

        public static Sys operator -(Sys c1, Sys c2)
        {
            Sys value = new Sys(new Matrix[c1.matrix.Length * c2.matrix.Length]);
            int n = 0;
            for (int i = 0; i < c2.matrix.Length; i++)
                for (int j = 0; j < c1.matrix.Length; j++)
                    value.matrix[n++] = c1.matrix[j] - c2.matrix[i];
            return value;
        }


        // class Sys*Sys

        public static Sys operator *(Sys c1, Sys c2)
        {
            Sys value = new Sys(new Matrix[c1.matrix.Length * c2.matrix.Length]);
            int n = 0;
            for (int i = 0; i < c2.matrix.Length; i++)
                for (int j = 0; j < c1.matrix.Length; j++)
                    value.matrix[n++] = c1.matrix[j] * c2.matrix[i];
            return value;
        }


        // class Sys/Sys

        public static Sys operator /(Sys c1, Sys c2)
        {
            Sys value = new Sys(new Matrix[c1.matrix.Length * c2.matrix.Length]);
            int n = 0;
            for (int i = 0; i < c2.matrix.Length; i++)
                for (int j = 0; j < c1.matrix.Length; j++)
                    value.matrix[n++] = c1.matrix[j] / c2.matrix[i];
            return value;
        }

        // class Sys^Sys

        public static Sys operator ^(Sys c1, Sys c2)
        {
            // Each pairing fills its own group c[g], with g counting pairings in the same order as
            // the other operators.
            Sys[] c = new Sys[c1.matrix.Length * c2.matrix.Length];
            int g = 0;

            for (int i = 0; i < c2.matrix.Length; i++)
                for (int j = 0; j < c1.matrix.Length; j++)
                {
                    // Each group starts with c1.Length × c2.Length slots. The matrix branch fills
                    // only slot g, and the empty slots are dropped at the end.
                    c[g] = new Sys(new Matrix[c1.matrix.Length * c2.matrix.Length]);
                    // The base is copied element by element, so the zero-exponent branch can
                    // overwrite the copy without touching the operand.
                    Matrix matrix = new Matrix(new Complex[c1.matrix[j].unit.GetLength(0), c1.matrix[j].unit.GetLength(1)]);

                    for (int k = 0; k < c1.matrix[j].unit.GetLength(1); k++)
                        for (int l = 0; l < c1.matrix[j].unit.GetLength(0); l++)
                            matrix.unit[l, k] = c1.matrix[j].unit[l, k];

                    // Matrix to an integer power: the exponent must be 1×1, with a zero imaginary
                    // numerator and a real denominator of 1. Any other mix of shapes, such as a
                    // non-scalar exponent, reaches the final else and throws the Lang[64] text.
                    if ((c1.matrix[j].unit.GetLength(0) * c1.matrix[j].unit.GetLength(1) > 1) && (c2.matrix[i].unit.GetLength(0) * c2.matrix[i].unit.GetLength(1) == 1) && (c2.matrix[i].unit[0, 0].Im.numerator == 0) && (c2.matrix[i].unit[0, 0].Re.denumerator == 1))
                    {
                        // A negative exponent starts from ToReverse of the base. Zero gives ones
                        // where the row equals the column and zeros elsewhere.
                        if (c2.matrix[i].unit[0, 0].Re.numerator < 0) matrix.unit = new Matrix(c1.matrix[j].unit).ToReverse().unit;
                        else if (c2.matrix[i].unit[0, 0].Re.numerator == 0) for (int k = 0; k < c1.matrix[j].unit.GetLength(1); k++)
                                for (int l = 0; l < c1.matrix[j].unit.GetLength(0); l++) if (k == l) matrix.unit[l, k] = (Complex)1; else matrix.unit[l, k] = (Complex)0;
                        c[g].matrix[g] = matrix;
                        // Multiplies by the start matrix |n| − 1 more times: A^3 = A·A·A, and A^-2
                        // = R·R with R taken from ToReverse. For 0 and 1 the loop does not run,
                        // leaving the identity-like matrix or A itself.
                        for (int k = 1; k < Math.Abs(Convert.ToDouble(c2.matrix[i].unit[0, 0].Re.numerator.ToString())); k++) c[g].matrix[g] = c[g].matrix[g] * matrix;
                    }
                    else if ((c2.matrix[i].unit.GetLength(0) * c2.matrix[i].unit.GetLength(1) == 1) && (c1.matrix[j].unit.GetLength(0) * c1.matrix[j].unit.GetLength(1) == 1))
                    {
                        double pi = Math.PI;
                        // Scalar to scalar: each fraction part is read back as a double through
                        // its text form. The base's modulus and argument come from Abs and Arg.
                        double c1_re_numerator = Convert.ToDouble(c1.matrix[j].unit[0, 0].Re.numerator.ToString());
                        double c1_re_denumerator = Convert.ToDouble(c1.matrix[j].unit[0, 0].Re.denumerator.ToString());
                        double c1_im_numerator = Convert.ToDouble(c1.matrix[j].unit[0, 0].Im.numerator.ToString());
                        double c1_im_denumerator = Convert.ToDouble(c1.matrix[j].unit[0, 0].Im.denumerator.ToString());
                        double c1_re = c1_re_numerator / c1_re_denumerator;
                        double c1_im = c1_im_numerator / c1_im_denumerator;

                        double c2_re_numerator = Convert.ToDouble(c2.matrix[i].unit[0, 0].Re.numerator.ToString());
                        double c2_re_denumerator = Convert.ToDouble(c2.matrix[i].unit[0, 0].Re.denumerator.ToString());
                        double c2_im_numerator = Convert.ToDouble(c2.matrix[i].unit[0, 0].Im.numerator.ToString());
                        double c2_im_denumerator = Convert.ToDouble(c2.matrix[i].unit[0, 0].Im.denumerator.ToString());
                        double c2_re = c2_re_numerator / c2_re_denumerator;
                        double c2_im = c2_im_numerator / c2_im_denumerator;

                        double ln_c1_abs = Math.Log(Convert.ToDouble(c1.matrix[j].unit[0, 0].Abs().numerator.ToString()) / Convert.ToDouble(c1.matrix[j].unit[0, 0].Abs().denumerator.ToString()));
                        double c1_arg = Convert.ToDouble(c1.matrix[j].unit[0, 0].Arg().numerator.ToString()) / Convert.ToDouble(c1.matrix[j].unit[0, 0].Arg().denumerator.ToString());
                        string c1_str = c1.matrix[j].ToString();
                        string c2_str = c2.matrix[i].ToString();

                        int N;

                        // A real exponent whose denominator d is below 100 gives d branches; any
                        // other exponent gives one. Example: 8^(1/3) has d = 3, so each branch has
                        // modulus 2 and the angles are 0, 2π/3 and 4π/3, that is 2, −1 + 1.732i
                        // and −1 − 1.732i.
                        if ((c2_im == 0) && (c2_re_denumerator < 100))
                        {
                            short K = Convert.ToInt16(c2_re_denumerator);
                            N = K;
                        }
                        else N = 1;


                        // With N > 1 the group is reallocated so that slot (g·N) + h exists for
                        // every pairing and branch. The largest index, N·c1.Length·c2.Length − 1,
                        // fits exactly.
                        if (c[g].matrix.Length != N * c1.matrix.Length * c2.matrix.Length)
                            c[g] = new Sys(new Matrix[N * c1.matrix.Length * c2.matrix.Length]);

                        // An operand that prints as the Lang[57] text is turned into an exception.
                        if ((c1_str == CanvasControl.Lang[57]) || (c2_str == CanvasControl.Lang[57])) throw new Exception(CanvasControl.Lang[57]);

                        // Zero to a nonzero power gives a single 0, and any base to the power
                        // zero, 0 included, gives a single 1. These branches advance g themselves,
                        // because continue skips the increment at the end of the loop body.
                        if ((c1_re == 0) && (c1_im == 0) && ((c2_re != 0) || (c2_im != 0)))
                        {
                            c[g] = new Sys(new Matrix[] { new Matrix(new Complex[,] { { (Complex)0 } }) });
                            g++;
                            continue;
                        }
                        else if ((c2_re == 0) && (c2_im == 0))
                        {
                            c[g] = new Sys(new Matrix[] { new Matrix(new Complex[,] { { (Complex)1 } }) });
                            g++;
                            continue;
                        }

                        for (int h = 0; h < N; h++)
                        {
                            // Evaluates exp(w·(ln|z| + i(arg z + 2πh))) for base z and exponent w,
                            // so each step of h adds 2π to the argument before the exponent scales
                            // it. exp_value is the modulus and sigma is the angle.
                            double exp_value = Math.Exp(c2_re * ln_c1_abs - c2_im * (c1_arg + 2 * pi * h));
                            double sigma = c2_im * ln_c1_abs + c2_re * c1_arg + c2_re * 2 * pi * h;

                            c[g].matrix[(g * N) + h] = new Matrix(new Complex[,] { { new Complex(exp_value * Math.Cos(sigma), exp_value * Math.Sin(sigma)) } });
                            // With the Single setting, the first branch whose imaginary numerator
                            // is zero replaces the whole group, and later branches are not
                            // computed.
                            if ((answer == AnswerType.Single) && (c[g].matrix[(g * N) + h].unit[0, 0].Im.numerator == 0))
                            {
                                c[g] = new Sys(new Matrix[] { c[g].matrix[(g * N) + h] });
                                break;
                            }
                        }
                    }
                    else throw new Exception(CanvasControl.Lang[64]);
                    g++;
                }
            int non_zero_count = 0;
            // Every pairing advances g exactly once, so by this point g equals c.Length and every
            // group is filled.
            for (int i = 0; i < c.Length; i++) c[i] = Collect(c[i]);
            // Two passes: the first counts the kept entries to size the result, and the second
            // copies them in the same order. Null slots throw on access and are skipped by the
            // empty catches. Entries whose real numerator has a dataLength of zero are left out
            // too.
            for (int i = 0; i < g; i++)
                for (int j = 0; j < c[i].matrix.Length; j++)
                    try
                    {
                        if (c[i].matrix[j].unit[0, 0].Re.numerator.dataLength != 0) non_zero_count++;
                    }
                    catch
                    {
                    }


            Sys result = new Sys(new Matrix[non_zero_count]);
            non_zero_count = 0;
            for (int i = 0; i < g; i++)
                for (int j = 0; j < c[i].matrix.Length; j++)
                    try
                    {
                        if (c[i].matrix[j].unit[0, 0].Re.numerator.dataLength != 0)
                        {
                            result.matrix[non_zero_count] = c[i].matrix[j];
                            non_zero_count++;
                        }
                    }
                    catch
                    {
                    }
            return result;
        }

        // Функция, убирающая лишние комплексные числа
        // при несоответствии AnswerType.
        private static Sys Collect(Sys value)
        {
            try
            {
                // c gathers the kept members at positions 0 to count − 1 and has room for all of
                // them.
                Sys c = new Sys(new Matrix[value.matrix.Length]);
                bool complete = false;
                int count = 0;
                for (int i = 0; i <= value.matrix.Length - 1; i++)
                    try
                    {
                        // The All and Single settings, or any non-scalar member, set complete, and
                        // the next iteration then breaks. Null slots throw and the inner catch
                        // skips them.
                        if ((!complete) && (value.matrix[i].unit.GetLength(0) * value.matrix[i].unit.GetLength(1) == 1))
                            switch (answer)
                            {
                                case AnswerType.All: { c = value; complete = true; count++; break; }
                                // Real keeps members whose imaginary part prints as "0", and
                                // Imaginary keeps the rest. Both only fill c; value is rebuilt
                                // from c after the loop.
                                case AnswerType.Real: if (value.matrix[i].unit[0, 0].Im.ToString() == "0") { c.matrix[count] = value.matrix[i]; count++; } break;
                                case AnswerType.Imaginary: if (value.matrix[i].unit[0, 0].Im.ToString() != "0") { c.matrix[count] = value.matrix[i]; count++; } break;
                                // Single replaces value at once with the first real member:
                                // members 1+i, 2 and −2 leave just 2.
                                case AnswerType.Single: if (value.matrix[i].unit[0, 0].Im.ToString() == "0") { value = new Sys(new Matrix[] { value.matrix[i] }); complete = true; count++; } break;
                                default: break;
                            }
                        else if ((!complete) && (value.matrix[i].unit.GetLength(0) * value.matrix[i].unit.GetLength(1) != 1)) { c = value; complete = true; count++; }
                        else if (complete) break;
                    }
                    catch
                    {
                    }
                // With no match, Single falls back to the first member that the slot holds. The
                // other kinds throw Lang[70], which the outer catch also receives, so value is
                // returned as it stands.
                if (count == 0) if (answer == AnswerType.Single) value = new Sys(new Matrix[] { Array.Find(value.matrix, m => (object)m != null) }); else throw new Exception(CanvasControl.Lang[70]);
                // Real and Imaginary copy the count kept members into a set of exactly that size.
                // Other settings return value as it stands: All left it whole, and Single has
                // already replaced it.
                switch (answer)
                {
                    case AnswerType.Real:
                    case AnswerType.Imaginary:
                        value = new Sys(new Matrix[count]);
                        for (int i = 0; i < count; i++) value.matrix[i] = c.matrix[i]; break;
                }
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// Two members count as repeats when their printed text matches. A full ToString with
        /// Unique therefore does a quadratic number of string comparisons.
        /// </summary>
        private bool Repeat(int inc)
        {
            for (int i = 0; i < inc; i++)
                if (matrix[i].ToString() == matrix[inc].ToString()) return true;
            return false;
        }

        /// <summary>
        /// Joins the members with ";". When sysset is Unique, members whose text repeats an earlier
        /// member are skipped.
        /// </summary>
        public override string ToString()
        {
            int count = 0;
            string res = "";
            for (int i = 0; i < matrix.GetLength(0); i++)
                if ((sysset != SysSettings.Unique) || (!(Repeat(i))))
                {
                    res += matrix[i] + ";";
                    count++;
                }
            // Exactly one kept member prints alone. Otherwise the form is sys{m1;m2;...;count;1}:
            // members 2 and -2 give "sys{2;-2;2;1}", and an empty set gives "sys{0;1}".
            if (count == 1) return res.TrimEnd(';');
            else return "sys{" + res + count + ";1}";
        }

        /// <summary>
        /// This method and the one-line methods below replace each member in place and return this,
        /// so the operand itself changes. VectorMulti reads value.matrix[i] for each index of this
        /// set.
        /// </summary>
        public Sys VectorMulti(Sys value) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].VectorMulti(value.matrix[i]); return this; }
        public Sys Factorial() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Factorial(); return this; }
        public Sys Trace() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Trace(); return this; }
        public Sys Sign() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Sign(); return this; }

        public Sys Abs() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Abs(); return this; }
        public Sys Arg() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Arg(); return this; }
        public Sys Ln() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Ln(); return this; }
        public Sys Tan() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Tan(); return this; }
        public Sys Cot() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Cot(); return this; }

        /// <summary>
        /// The base must be a single member. A 1×1 base of zero throws Lang[71], and a base of
        /// exactly 1 throws Lang[72]. These checks run inside the loop, so an empty set skips them
        /// and is returned unchanged.
        /// </summary>
        public Sys Log(Sys Base)
        {
            if (Base.matrix.Length > 1) throw new Exception(CanvasControl.Lang[3]);
            else for (int i = 0; i < matrix.GetLength(0); i++)
                {
                    if ((Base.matrix[0].unit.Length == 1) && (Base.matrix[0].unit[0, 0].Re.numerator == 0) && (Base.matrix[0].unit[0, 0].Im.numerator == 0))
                        throw new Exception(CanvasControl.Lang[71]);
                    if ((Base.matrix[0].unit.Length == 1) && (Base.matrix[0].unit[0, 0].Re.numerator == 1) && (Base.matrix[0].unit[0, 0].Re.denumerator == 1) && (Base.matrix[0].unit[0, 0].Im.numerator == 0))
                        throw new Exception(CanvasControl.Lang[72]);

                    matrix[i] = matrix[i].Log(Base.matrix[0]);
                }
            return this;
        }

        public Sys Sin() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Sin(); return this; }
        public Sys Cos() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Cos(); return this; }
        public Sys ASin() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ASin(); return this; }
        public Sys ACos() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ACos(); return this; }
        public Sys ATan() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ATan(); return this; }
        public Sys ACot() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ACot(); return this; }

        public Sys SinH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].SinH(); return this; }
        public Sys CosH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].CosH(); return this; }
        public Sys TanH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].TanH(); return this; }
        public Sys CotH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].CotH(); return this; }
        public Sys ASinH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ASinH(); return this; }
        public Sys ACosH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ACosH(); return this; }
        public Sys ATanH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ATanH(); return this; }
        public Sys ACotH() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ACotH(); return this; }

        public Sys ToTransponent() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].ToTransponent(); return this; }
        public Sys Rank() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Rank(); return this; }
        public Sys Determinant() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Determinant(); return this; }
        public Sys VMinor(int row, int col) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].VMinor(row, col); return this; }
        public Sys Rows() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Rows(); return this; }
        public Sys Cols() { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Cols(); return this; }

        /// <summary>
        /// Unlike the in-place methods, Re and Im fill a new set and leave this one untouched.
        /// xy2pol relies on that when it calls both on the same instance.
        /// </summary>
        public Sys Re()
        {
            Sys value = new Sys(new Matrix[matrix.Length]);
            for (int i = 0; i < matrix.GetLength(0); i++) value.matrix[i] = matrix[i].Re();
            return value;
        }



        public Sys Im()
        {
            Sys value = new Sys(new Matrix[matrix.Length]);
            for (int i = 0; i < matrix.GetLength(0); i++) value.matrix[i] = matrix[i].Im();
            return value;
        }

        /// <summary>
        /// Splits each member into its real and imaginary parts, then converts them with the
        /// two-argument overload.
        /// </summary>
        public Sys xy2pol()
        {
            Sys re = Re();
            Sys im = Im();
            return re.xy2pol(im);
        }

        public Sys xy2pol(Sys value)
        {
            // Each operand must be a single member (else Lang[3]), a 1×1 matrix (else Lang[4]) and
            // real (else Lang[59]).
            if ((matrix.Length > 1) || (value.matrix.Length > 1)) throw new Exception(CanvasControl.Lang[3]);
            if ((matrix[0].unit.Length > 1) || (value.matrix[0].unit.Length > 1)) throw new Exception(CanvasControl.Lang[4]);
            if ((matrix[0].unit[0, 0].Im.numerator != 0) || (value.matrix[0].unit[0, 0].Im.numerator != 0)) throw new Exception(CanvasControl.Lang[59]);

            Complex complex_value = new Complex(matrix[0].unit[0, 0].Re, value.matrix[0].unit[0, 0].Re);
            // Builds x + iy and returns the set {modulus, angle}. The angle is multiplied by a
            // fixed fraction when Complex.corner is Deg and by 1 otherwise.
            return new Sys(new Matrix[] { new Matrix(new Complex[,] { { complex_value } }).Abs(), new Matrix(new Complex[,] { { complex_value } }).Arg() * (new Matrix(new Complex[,] { { Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(78787541L), new SuperLong(1375102L)), new Drob()) : (Complex)1 } })) });
        }

        /// <summary>
        /// Takes this as the radius r and value as the angle θ, applies the same checks as xy2pol,
        /// and returns {r·cos θ, r·sin θ}.
        /// </summary>
        public Sys pol2xy(Sys value)
        {
            if ((matrix.Length > 1) || (value.matrix.Length > 1)) throw new Exception(CanvasControl.Lang[3]);
            if ((matrix[0].unit.Length > 1) || (value.matrix[0].unit.Length > 1)) throw new Exception(CanvasControl.Lang[4]);
            if ((matrix[0].unit[0, 0].Im.numerator != 0) || (value.matrix[0].unit[0, 0].Im.numerator != 0)) throw new Exception(CanvasControl.Lang[59]);

            return new Sys(new Matrix[] { matrix[0] * value.matrix[0].Cos(), matrix[0] * value.matrix[0].Sin() });
        }

        /// <summary>
        /// These methods also work in place; the indices are passed unchanged to every member's
        /// Matrix method.
        /// </summary>
        public Sys Row(int value) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Row(value); return this; }
        public Sys Col(int value) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Col(value); return this; }
        public Sys El(int row, int col) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].El(row, col); return this; }
        public Sys Minor(int row, int col) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Minor(row, col); return this; }
        public Sys Alg(int row, int col) { for (int i = 0; i < matrix.GetLength(0); i++) matrix[i] = matrix[i].Alg(row, col); return this; }
        /// <summary>
        /// Static, so one setting governs every power result. It decides which branches Collect
        /// keeps, and under Single it lets the power loop stop at the first real branch.
        /// </summary>
        public static AnswerType answer;
        /// <summary>
        /// Static as well; only Unique changes ToString.
        /// </summary>
        public static SysSettings sysset;

        /// <summary>
        /// Each member is one alternative value. Slots may be null while the power operator is
        /// building its result.
        /// </summary>
        public Matrix[] matrix;
    }
}
