/*
 * Pairs an expression with its derivative by one variable and builds both together. Combining
 * pairs applies the sum, product, quotient and power rules, and each function method applies the
 * chain rule to its inner derivative. A leaf's derivative is computed lazily. Each result keeps
 * the param of its left or own operand.
 */
using System;

namespace BelreRex
{
    public class Finish
    {
        protected OPZAlg Equ;
        protected OPZAlg Dif;
        protected string param;
        public OPZAlg equ
        {
            get
            {
                return Equ;
            }
            set
            {
                Equ = value;
            }
        }
        /// <summary>
        /// A pair built with a null derivative computes and stores it on first read, and later
        /// reads reuse it.
        /// </summary>
        public OPZAlg dif
        {
            get
            {
                if (Dif == null)
                    return Dif = Diff();
                else
                    return Dif;
            }
            set
            {
                Dif = value;
            }
        }

        public Finish(OPZAlg equ, OPZAlg dif, string param)
        {
            Equ = equ;
            Dif = dif;
            this.param = param;
        }
        #region Алгебраические операторы
        public static Finish operator +(Finish c1, Finish c2)
        {
            return new Finish(c1.equ + c2.equ, c1.dif + c2.dif, c1.param);
        }
        public static Finish operator -(Finish c1, Finish c2)
        {
            return new Finish(c1.equ - c2.equ, c1.dif - c2.dif, c1.param);
        }
        /// <summary>
        /// Product rule u'v + uv'. Example: u = x with derivative 1 and v = 3 with derivative 0
        /// give x*3 with derivative 1*3 + x*0.
        /// </summary>
        public static Finish operator *(Finish c1, Finish c2)
        {
            return new Finish(c1.equ * c2.equ, (c1.dif * c2.equ) + (c1.equ * c2.dif), c1.param);
        }
        /// <summary>
        /// Quotient rule (u'v - uv') / v^2, using OPZAlg's power operator.
        /// </summary>
        public static Finish operator /(Finish c1, Finish c2)
        {
            return new Finish(c1.equ / c2.equ, ((c1.dif * c2.equ) - (c1.equ * c2.dif)) / (c2.equ ^ (OPZAlg)2), c1.param);
        }
        /// <summary>
        /// A single numeric exponent n uses the power rule u' n u^(n-1). Any other exponent uses
        /// u^v (v' L(u) + u' v / u), where L is the function Ln applies via Type[3]. Example: x ^ 2
        /// gives derivative 1*2*x^(2-1).
        /// </summary>
        public static Finish operator ^(Finish c1, Finish c2)
        {
            if (c2.equ.arr.Length == 1 && IsNumber.Check(c2.equ.arr[0].equ))
                return new Finish(c1.equ ^ c2.equ, (c1.dif * c2.equ) * ((c1.equ ^ (c2.equ - (OPZAlg)1))), c1.param);
            else
                return new Finish(c1.equ ^ c2.equ, (c1.equ ^ c2.equ) * (((c2.dif * c1.equ.Function(CanvasControl.Type[3]))) + ((c1.dif * c2.equ) / c1.equ)), c1.param);
        }
        #endregion Алгебраические операторы

        #region Производные функций
        /// <summary>
        /// The derivative u' |u| / u divides by the expression itself.
        /// </summary>
        public Finish Abs()
        {
            return new Finish(equ.Function(CanvasControl.Type[31]), dif * equ.Function(CanvasControl.Type[31]) / equ, param);
        }
        public Finish Ln()
        {
            return new Finish(equ.Function(CanvasControl.Type[3]), dif / equ, param);
        }
        public Finish Lg()
        {
            // u' / (u L(10)), with L the function Ln applies, here applied to the constant 10.
            return new Finish(equ.Function(CanvasControl.Type[25]), dif / (equ * new OPZAlg((OPZAlg)10).Function(CanvasControl.Type[3])), param);
        }
        /// <summary>
        /// Quotient rule on L(this) / L(c1) gives (c u' L(c) - u c' L(u)) / (u c L(c)^2), so this
        /// is the argument and c1 the base.
        /// </summary>
        public Finish Log(Finish c1)
        {
            return new Finish(equ.Log(c1.equ), ((c1.equ * dif * ((c1.equ).Function(CanvasControl.Type[3]))) - (equ * c1.dif * (equ).Function(CanvasControl.Type[3]))) / (equ * c1.equ * (((c1.equ).Function(CanvasControl.Type[3])) ^ (OPZAlg)2)), param);
        }
        public Finish Sin()
        {
            return new Finish(equ.Function(CanvasControl.Type[19]), (dif * equ.Function(CanvasControl.Type[20])), param);
        }
        public Finish Cos()
        {
            return new Finish(equ.Function(CanvasControl.Type[20]), -dif * equ.Function(CanvasControl.Type[19]), param);
        }
        /// <summary>
        /// u' / (2 Sqr(u)), the chain rule for a square root.
        /// </summary>
        public Finish Sqr()
        {
            return new Finish(equ.Function(CanvasControl.Type[28]), dif / ((OPZAlg)2 * equ.Function(CanvasControl.Type[28])), param);
        }
        /// <summary>
        /// For R = equ.Sqrt(c1.equ), the derivative R (c u'/u - L(u) c') / c^2 is that of u^(1/c),
        /// so c1 is the root degree.
        /// </summary>
        public Finish Sqrt(Finish c1)
        {
            return new Finish(equ.Sqrt(c1.equ), equ.Sqrt(c1.equ) * ((c1.equ * dif / equ) - equ.Function(CanvasControl.Type[3]) * c1.dif) / ((c1.equ ^ (OPZAlg)2)), param);
        }
        /// <summary>
        /// Tan, Cot, Tanh and Coth divide u' by a squared Cos, Sin, Cosh or Sinh, with Cot and Coth
        /// negated.
        /// </summary>
        public Finish Tan()
        {
            return new Finish(equ.Function(CanvasControl.Type[21]), dif / ((equ.Function(CanvasControl.Type[20]) ^ (OPZAlg)2)), param);
        }
        public Finish Cot()
        {
            return new Finish(equ.Function(CanvasControl.Type[22]), -dif / ((equ.Function(CanvasControl.Type[19]) ^ (OPZAlg)2)), param);
        }
        public Finish Sec()
        {
            return new Finish(equ.Function(CanvasControl.Type[23]), dif * equ.Function(CanvasControl.Type[23]) * (equ.Function(CanvasControl.Type[21])), param);
        }
        public Finish Cosec()
        {
            return new Finish(equ.Function(CanvasControl.Type[24]), -dif * equ.Function(CanvasControl.Type[24]) * (equ.Function(CanvasControl.Type[22])), param);
        }
        public Finish Sinh()
        {
            return new Finish(equ.Function(CanvasControl.Type[4]), dif * (equ.Function(CanvasControl.Type[5])), param);
        }
        public Finish Cosh()
        {
            return new Finish(equ.Function(CanvasControl.Type[5]), dif * (equ.Function(CanvasControl.Type[4])), param);
        }
        public Finish Tanh()
        {
            return new Finish(equ.Function(CanvasControl.Type[6]), dif / ((equ.Function(CanvasControl.Type[5]) ^ (OPZAlg)2)), param);
        }
        public Finish Coth()
        {
            return new Finish(equ.Function(CanvasControl.Type[7]), -dif / ((equ.Function(CanvasControl.Type[4]) ^ (OPZAlg)2)), param);
        }
        /// <summary>
        /// Asin and Acos divide by Sqr(1 - u^2), Asec and Acsc by u Sqr(u^2 - 1), and Acos and Acsc
        /// are negated.
        /// </summary>
        public Finish Asin()
        {
            return new Finish(equ.Function(CanvasControl.Type[15]), dif / new OPZAlg((OPZAlg)1 - (equ ^ (OPZAlg)2)).Function(CanvasControl.Type[28]), param);
        }
        public Finish Acos()
        {
            return new Finish(equ.Function(CanvasControl.Type[16]), -dif / new OPZAlg((OPZAlg)1 - (equ ^ (OPZAlg)2)).Function(CanvasControl.Type[28]), param);
        }
        public Finish Atan()
        {
            return new Finish(equ.Function(CanvasControl.Type[17]), dif / ((OPZAlg)1 + (equ ^ (OPZAlg)2)), param);
        }
        public Finish Acot()
        {
            return new Finish(equ.Function(CanvasControl.Type[18]), -dif / ((OPZAlg)1 + (equ ^ (OPZAlg)2)), param);
        }
        public Finish Asec()
        {
            return new Finish(equ.Function(CanvasControl.Type[42]), dif / (equ * new OPZAlg((equ ^ (OPZAlg)2) - (OPZAlg)1).Function(CanvasControl.Type[28])), param);
        }
        public Finish Acsc()
        {
            return new Finish(equ.Function(CanvasControl.Type[43]), -dif / (equ * new OPZAlg((equ ^ (OPZAlg)2) - (OPZAlg)1).Function(CanvasControl.Type[28])), param);
        }
        #endregion Производные функций

        /// <summary>
        /// 1 only when the expression is a single token equal to param, so numbers and other names
        /// give 0.
        /// </summary>
        protected OPZAlg Diff()
        {
            if (Equ != null && Equ.arr.Length == 1 && Equ.arr[0].equ == param)
                return (OPZAlg)"1";
            else
                return (OPZAlg)"0";
        }
    }
}
