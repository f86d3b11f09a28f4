/*
 * Represents a complex number as two Drob parts, Re and Im, and builds arithmetic, logarithms,
 * trigonometric, hyperbolic and inverse functions on them. The four basic operators take a
 * shortcut when both imaginary numerators are zero; otherwise they apply the usual complex
 * formulas to Drob values. Power and the hyperbolic and inverse-trig functions wrap values in
 * single-cell Matrix and Sys objects, then read the answer back from matrix[0].unit[0, 0]. The
 * static corner field is shared by all instances and decides whether function inputs are scaled,
 * or inverse results multiplied, by a fixed Drob factor. ToEI and ToString turn the value into a
 * postfix EquImage sequence and a display string.
 */
using System;

namespace BelreRex
{
    public class Complex
    {
        /// <summary>
        /// Shared by every Complex, so setting it changes all later calls. With CornerType.Deg the
        /// trig and hyperbolic functions multiply their input z by a fixed Drob ratio, and the
        /// inverse functions multiply their result by another fixed ratio.
        /// </summary>
        public static CornerType corner;

        public Drob Re;
        public Drob Im;

        /// <summary>
        /// Zero, with both parts stored as 0 over 1.
        /// </summary>
        public Complex()
            : this(new Drob(0, 1), new Drob(0, 1))
        {
        }

        /// <summary>
        /// Each double becomes a Drob over denominator 1; how a fractional double is held is left
        /// to Drob.
        /// </summary>
        public Complex(double Re, double Im)
            : this(new Drob(Re, 1), new Drob(Im, 1))
        {
        }

        public Complex(string Re, string Im)
            : this(new Drob(Re, "1"), new Drob(Im, "1"))
        {
        }

        /// <summary>
        /// Builds a new Complex from the Re and Im of ReIm through the Drob constructor below.
        /// </summary>
        public Complex(Complex ReIm)
            : this(ReIm.Re, ReIm.Im)
        {
        }

        public Complex(Drob Re, Drob Im)
        {
            this.Re = Re;
            this.Im = Im;
        }

        /// <summary>
        /// Lets int literals mix with Complex, as in 1 / ei or 2 * new Complex(0, 1); the value
        /// becomes value + 0i.
        /// </summary>
        static public implicit operator Complex(int value)
        {
            return new Complex(value, 0);
        }

        public static Complex operator +(Complex c1, Complex c2)
        {
            // Only numerators are tested, so an imaginary part counts as zero exactly when its
            // numerator is 0; the shortcut then gives an int 0 imaginary part. The same test opens
            // -, * and /.
            if (c1.Im.numerator == 0 && c2.Im.numerator == 0)
                return new Complex(c1.Re + c2.Re, 0);
            else
                return new Complex(c1.Re + c2.Re, c1.Im + c2.Im);
        }

        public static Complex operator -(Complex c1, Complex c2)
        {
            if (c1.Im.numerator == 0 && c2.Im.numerator == 0)
                return new Complex(c1.Re - c2.Re, 0);
            else
                return new Complex(c1.Re - c2.Re, c1.Im - c2.Im);
        }

        /// <summary>
        /// (a+bi)(c+di) = (ac−bd) + (ad+cb)i. Example: (1+2i)(3+4i) gives (3−8) + (4+6)i = −5+10i.
        /// </summary>
        public static Complex operator *(Complex c1, Complex c2)
        {
            if (c1.Im.numerator == 0 && c2.Im.numerator == 0)
                return new Complex(c1.Re * c2.Re, 0);
            else
                return new Complex(c1.Re * c2.Re - c1.Im * c2.Im, c1.Re * c2.Im + c2.Re * c1.Im);
        }

        public static Complex operator /(Complex c1, Complex c2)
        {
            // Divides by multiplying by the conjugate of c2 over |c2|². Example: (1+2i)/(1+i):
            // denominator 1+1 = 2, real (1+2)/2 = 3/2, imaginary (1·2 − 1·1)/2 = 1/2, giving 3/2 +
            // 1/2i.
            if (c1.Im.numerator == 0 && c2.Im.numerator == 0)
                return new Complex(c1.Re / c2.Re, 0);
            else
                return new Complex((c1.Re * c2.Re + c1.Im * c2.Im) / (c2.Re * c2.Re + c2.Im * c2.Im),
                   (c2.Re * c1.Im - c1.Re * c2.Im) / (c2.Re * c2.Re + c2.Im * c2.Im));
        }

        public static Complex operator ^(Complex c1, Complex c2)
        {
            // Both operands go into single-cell Sys values, Sys ^ does the work, and cell [0, 0]
            // of the first matrix is the result.
            return new Sys(new Sys(new Matrix(c1)) ^ new Sys(new Matrix(c2))).matrix[0].unit[0, 0];
        }

        //Модуль
        public Drob Abs()
        {
            // |z|² = (a/b)² + (c/d)² is put over the common denominator b²d², so p = a²d² + c²b²
            // and q = b²d². Example: 3/1 and 4/1 give p = 25, q = 1, and the result 5/1.
            SuperLong p = Re.numerator * Re.numerator * Im.denumerator * Im.denumerator +
                   Im.numerator * Im.numerator * Re.denumerator * Re.denumerator;
            SuperLong q = Re.denumerator * Re.denumerator * Im.denumerator * Im.denumerator;

            // Below 300 decimal digits both values go through double square roots, which may give
            // non-integer numerator and denominator; longer values use SuperLong.sqrt instead.
            if (p.ToString().Length < 300 && q.ToString().Length < 300)
            {
                double numerator = Math.Sqrt(Convert.ToDouble(p.ToString()));
                double denumerator = Math.Sqrt(Convert.ToDouble(q.ToString()));
                return new Drob(numerator, denumerator);
            }
            else
            {
                SuperLong numerator = p.sqrt();
                SuperLong denumerator = q.sqrt();
                return new Drob(numerator, denumerator);  
            }
        }

        //Натуральный логарифм
        public Complex Ln()
        {
            // Ln(z) = ln|z| + i·arg(z), both parts reduced to double. Example: z = −1 gives |z| =
            // 1 and arg = π, so the result is 0 + πi. Abs and Arg run before the zero check.
            Drob abs = Abs();
            Drob arg = Arg();
            if (Re.numerator == 0 && Im.numerator == 0)
                throw new Exception(CanvasControl.Lang[58]);

            return new Complex(new Drob(Math.Log(Convert.ToDouble(abs.numerator.ToString()) / Convert.ToDouble(abs.denumerator.ToString())), 1),
                new Drob(Convert.ToDouble(arg.numerator.ToString()) / Convert.ToDouble(arg.denumerator.ToString()), 1));
        }

        public Complex Sign()
        {
            // Only real values are accepted; the imaginary part is compared as a string to "0".
            if (Im.ToString() != "0")
                throw new Exception(CanvasControl.Lang[59]);
            // The sign is read from the real part's text: exactly "0" gives 0, a leading '-' gives
            // −1, anything else gives 1.
            string Re = this.Re.ToString();
            if (Re == "0")
                return new Complex(new Drob(0, 1), new Drob(0, 1));
            else if(Re.StartsWith("-"))
                return new Complex(new Drob(-1, 1), new Drob(0, 1));
            return new Complex(new Drob(1, 1), new Drob(0, 1));
		}

        //Логарифм по основанию Base
        public Complex Log(Complex Base)
        {
            if (Re.numerator == 0 && Im.numerator == 0)
                throw new Exception(CanvasControl.Lang[58]);

            // Change of base, Ln(z) / Ln(Base). A zero Base throws inside Base.Ln().
            return Ln() / Base.Ln();
        }

        //Действительная часть числа
        public Complex RE()
        {
            // The part comes back as a real Complex with imaginary part 0.
            return new Complex(Re, 0);
        }

        //Мнимая часть числа
        public Complex IM()
        {
            // The imaginary part is returned as the real part, so IM of 3+4i is 4+0i.
            return new Complex(Im, 0);
        }

        public Complex Sin() 
        {
            // z starts as this, but *= builds a new Complex through operator *, so this instance
            // is not changed.
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            // With ei = Decision.ei ^ z, the result is (ei − 1/ei) / (2i); 1 / ei relies on the
            // int conversion. Cos, Tan and Cot below reuse the same ei.
            Complex ei = Decision.ei ^ z;
            return (ei - 1 / ei) / (2 * new Complex(0, 1));
        }

        public Complex Cos()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            Complex ei = Decision.ei ^ z;
            return (ei + 1 / ei) / 2;
        }

        public Complex Tan()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            Complex ei = Decision.ei ^ z;
            // Computed as (ei² − 1) / (i(ei² + 1)); Cot below uses the reciprocal of the same
            // expression.
            return (ei * ei - 1) / (new Complex(0, 1) * (ei * ei + 1));
        }

        public Complex Cot()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            Complex ei = Decision.ei ^ z;
            return new Complex(0, 1) * (ei * ei + 1) / (ei * ei - 1);
        }

        public Complex ASin()
        {
            // Builds 1 − z² in a single-cell Sys and raises it to 0.5 with Sys ^; ln = iz + that
            // root, and the result is −i·Ln(ln).
            Sys sqrt = new Sys(new Matrix[] { new Matrix(new Complex[,] { { new Complex(1 - this * this) } }) });
            Sys ln = (Sys)(new Complex(0, 1) * this) + (sqrt ^ (Sys)new Complex(0.5, 0));
            // Unlike Sin and Cos, which scale their input, the inverse functions multiply their
            // output by this factor, or by 1 when corner is not Deg.
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return new Complex(0, -1) * ln.Ln().matrix[0].unit[0, 0] * corner;
        }

        public Complex ACos()
        {
            Sys sqrt = new Sys(new Matrix[] { new Matrix(new Complex[,] { { new Complex(1 - this * this) } }) });
            // ln = z + i·sqrt(1 − z²); the result is −i·Ln(ln), scaled as in ASin.
            Sys ln = (Sys)this + (Sys)new Complex(0, 1) * (sqrt ^ (Sys)new Complex(0.5, 0));
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return new Complex(0, -1) * ln.Ln().matrix[0].unit[0, 0] * corner;
        }

        public Complex ATan()
        {
            // ln = (1 + iz)/(1 − iz) and the result is (−i/2)·Ln(ln). new Complex(0, -1) / 2 goes
            // through the full division and gives 0 − 1/2 i.
            Complex ln = ((Complex)1 + new Complex(0, 1) * this) / ((Complex)1 - new Complex(0, 1) * this);
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return new Complex(0, -1) / 2 * ln.Ln() * corner;
        }

        public Complex ACot()
        {
            // ln = (iz + 1)/(iz − 1) and the result is (i/2)·Ln(ln).
            Complex ln = (new Complex(0, 1) * this + (Complex)1) / (new Complex(0, 1) * this - (Complex)1);
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return new Complex(0, 1) / 2 * ln.Ln() * corner;
        }

        public Complex SinH()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            // e is a Sys holding Math.E raised to z, so 1 / e, the subtraction and / 2 all run as
            // Sys operators before cell [0, 0] is read back.
            Sys e = new Sys(new Matrix(Math.E)) ^ z;
            return new Sys((e - 1 / e) / 2).matrix[0].unit[0, 0];
        }

        public Complex CosH()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            Sys e = new Sys(new Matrix(Math.E)) ^ z;
            // (e + 1/e) / 2 on Sys values; TanH and CotH below divide the same two sums against
            // each other.
            return new Sys((e + 1 / e) / 2).matrix[0].unit[0, 0];
        }

        public Complex TanH()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            Sys e = new Sys(new Matrix(Math.E)) ^ z;
            return new Sys((e - 1 / e) / (e + 1 / e)).matrix[0].unit[0, 0];
        }

        public Complex CotH()
        {
            Complex z = this;
            if (corner == CornerType.Deg)
                z *= new Complex(new Drob(new SuperLong(1375102), new SuperLong(78787541)), new Drob());
            Sys e = new Sys(new Matrix(Math.E)) ^ z;
            return new Sys((e + 1 / e) / (e - 1 / e)).matrix[0].unit[0, 0];
        }

        public Complex ASinH()
        {
            // ln = z + sqrt(z² + 1), with the root taken by Sys ^ 0.5; the result is Ln(ln) times
            // the corner factor.
            Sys sqrt = new Sys(new Matrix[] { new Matrix(new Complex[,] { { new Complex(this * this + 1) } }) });
            Sys ln = (Sys)this + (sqrt ^ (Sys)new Complex(0.5, 0));
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return ln.Ln().matrix[0].unit[0, 0] * corner;
        }

        public Complex ACosH()
        {
            // Same shape as ASinH with z² − 1 under the root.
            Sys sqrt = new Sys(new Matrix[] { new Matrix(new Complex[,] { { new Complex(this * this - 1) } }) });
            Sys ln = (Sys)this + (sqrt ^ (Sys)new Complex(0.5, 0));
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return ln.Ln().matrix[0].unit[0, 0] * corner;
        }

        public Complex ATanH()
        {
            // Half of Ln((1 + z)/(1 − z)); z = 1 makes the divisor zero.
            Complex ln = ((Complex)1 + this) / ((Complex)1 - this);
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return new Complex(1, 0) / 2 * ln.Ln() * corner;
        }

        public Complex ACotH()
        {
            // Half of Ln((z + 1)/(z − 1)); z = 1 makes the divisor zero.
            Complex ln = (this + (Complex)1) / (this - (Complex)1);
            Complex corner = Complex.corner == CornerType.Deg ? new Complex(new Drob(new SuperLong(857374503), new SuperLong(14964008)), new Drob()) : new Complex(1, 0);
            return new Complex(1, 0) / 2 * ln.Ln() * corner;
        }

        //Аргумент
        public Drob Arg()
        {
            double pi = Math.PI;
            double arg = 0;
            // Numerators and denominators are read separately through their decimal strings so
            // values beyond long range can still reach double.
            double Im = Convert.ToDouble(this.Im.numerator.ToString());
            double Re = Convert.ToDouble(this.Re.numerator.ToString());
            double iden = Convert.ToDouble(this.Im.denumerator.ToString());
            double rden = Convert.ToDouble(this.Re.denumerator.ToString());
            // For Re = 0 the result is ±π/2, or 0 when Im is also 0. Otherwise it lies in the
            // principal range above -π and up to π. Only the numerators decide the branch.
            if (Re == 0)
                arg = Math.Sign(Im) * pi / 2;
            else
                arg = Math.Atan2(Im * rden, iden * Re);
            // Atan2(Im·rden, iden·Re) cross-multiplies the two fractions. Example: Re = 1/2, Im =
            // 1/2 gives Atan2(2, 2) = π/4.
            return new Drob(arg, 1);
        }

        //преобразование в  EquImage
        public EquImage[] ToEI()
        {
            // Both parts are first turned into postfix token sequences; the branches then test
            // their shape, treating a lone "0" as zero, a lone "1" as one, and 0, 1, - as minus
            // one.
            EquImage[] re = Re.ToEI();
            EquImage[] im = Im.ToEI();
            // Both parts nonzero. Minus one gives re i -, and plus one gives re i +.
            if ((re.Length != 1 || re[0].equ != "0") && (im.Length != 1 || im[0].equ != "0"))
                if (im.Length == 3 && im[0].equ == "0" && im[1].equ == "1" && im[2].equ == "-")
                {
                    EquImage[] eresult = new EquImage[re.Length + 2];
                    int k = 0;
                    for (int i = 0; i < re.Length; i++)
                        eresult[k++] = re[i];
                    eresult[k++] = new EquImage("i", EquType.Operand, 0);
                    eresult[k++] = new EquImage("-", EquType.Operator, 2);
                    return eresult;
                }
                else if (im.Length == 1 && im[0].equ == "1")
                {
                    EquImage[] eresult = new EquImage[re.Length + 2];
                    int k = 0;
                    for (int i = 0; i < re.Length; i++)
                        eresult[k++] = re[i];
                    eresult[k++] = new EquImage("i", EquType.Operand, 0);
                    eresult[k++] = new EquImage("+", EquType.Operator, 2);
                    return eresult;
                }
                else if (im.Length >= 3 && im[im.Length - 1].equ == "-" && im[0].equ == "0")
                {
                    EquImage[] eresult = new EquImage[re.Length + im.Length + 1];
                    int k = 0;
                    for (int i = 0; i < re.Length; i++)
                        eresult[k++] = re[i];
                    for (int i = 1; i < im.Length - 1; i++)
                        eresult[k++] = im[i];
                    eresult[k++] = new EquImage("i", EquType.Operand, 0);
                    eresult[k++] = new EquImage("*", EquType.Operator, 2);
                    eresult[k++] = new EquImage("-", EquType.Operator, 2);
                    return eresult;
                }
                else
                {
                    // General case: re im i * +, that is re + im·i.
                    EquImage[] eresult = new EquImage[re.Length + im.Length + 3];
                    int k = 0;
                    for (int i = 0; i < re.Length; i++)
                        eresult[k++] = re[i];
                    for (int i = 0; i < im.Length; i++)
                        eresult[k++] = im[i];
                    eresult[k++] = new EquImage("i", EquType.Operand, 0);
                    eresult[k++] = new EquImage("*", EquType.Operator, 2);
                    eresult[k++] = new EquImage("+", EquType.Operator, 2);
                    return eresult;
                }
            else if (re.Length == 1 && re[0].equ == "0")
                if (im.Length == 3 && im[0].equ == "0" && im[1].equ == "1" && im[2].equ == "-")
                    return new EquImage[] { new EquImage("0", EquType.Operand, 0), new EquImage("i", EquType.Operand, 0), new EquImage("-", EquType.Operator, 2) };
                else if (im.Length == 1 && im[0].equ == "1")
                    return new EquImage[] { new EquImage("i", EquType.Operand, 0) };
                else if (im.Length >= 3 && im[im.Length - 1].equ == "-" && im[0].equ == "0")
                {
                    // Keeps the leading 0 and drops only the trailing -, giving 0 X i * -, that is
                    // 0 − X·i.
                    EquImage[] eresult = new EquImage[im.Length + 2];
                    int k = 0;
                    for (int i = 0; i < im.Length - 1; i++)
                        eresult[k++] = im[i];
                    eresult[k++] = new EquImage("i", EquType.Operand, 0);
                    eresult[k++] = new EquImage("*", EquType.Operator, 2);
                    eresult[k++] = new EquImage("-", EquType.Operator, 2);
                    return eresult;
                }
                else
                {
                    EquImage[] eresult = new EquImage[im.Length + 2];
                    int k = 0;
                    for (int i = 0; i < im.Length; i++)
                        eresult[k++] = im[i];
                    eresult[k++] = new EquImage("i", EquType.Operand, 0);
                    eresult[k++] = new EquImage("*", EquType.Operator, 2);
                    return eresult;
                }
            else if (im.Length == 1 && im[0].equ == "0")
                return Re.ToEI();
            else
                return new EquImage[] { new EquImage("0", EquType.Operand, 0) };
        }


        public override string ToString()
        {
            string Re = this.Re.ToString();
            string Im = this.Im.ToString();
            // Any part whose text contains 'E' is shown as "0".
            if (Re.IndexOf('E') != -1)
                Re = "0";
            if (Im.IndexOf('E') != -1)
                Im = "0";
            // Examples: 3 with −1 gives "3-i", with 2 "3+2*i", and with −2 "3-2*i", since the
            // minus sign comes from Im itself. A zero real part gives "-i", "i" or "2*i", and a
            // zero imaginary part gives the real text alone.
            if (Re != "0" && Im != "0")
                if (Im == "-1")
                    return Re + "-i";
                else if (Im == "1")
                    return Re + "+i";
                else if (Im.StartsWith("-"))
                    return Re + "" + Im + "*i";
                else
                    return Re + "+" + Im + "*i";
            else if (Re == "0" && Im != "0")
                if (Im == "-1")
                    return "-i";
                else if (Im == "1")
                    return "i";
                else
                    return Im + "*i";
            else if (Im == "0" && Re != "0")
                return Re;
            else
                return "0";
        }
    }
}
