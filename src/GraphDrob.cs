/*
 * Stores a fraction as two doubles and does arithmetic on it. Every constructor ends in the
 * two-double constructor. That constructor reduces the pair with Euclid's algorithm and moves the
 * sign onto the numerator. The operators cross-multiply and pass the raw products back to it, so
 * their results come out reduced.
 */
using System;
using System.Windows.Forms;

namespace BelreRex
{
    public class GraphDrob
    {
        public GraphDrob(GraphDrob numdenum) : this(numdenum.numerator, numdenum.denumerator) { }
        /// <summary>
        /// Decimal text becomes an integer over a power of ten: "2.5" over "1" turns into 25 over
        /// 10, which reduces to 5/2.
        /// </summary>
        public GraphDrob(string numStr, string denumStr)
        {
            // Fixed 15-decimal formatting, then trimming zeros and the separator, yields "3" for 3
            // and "2.5" for 2.5. The split below therefore finds two parts only for a true
            // fraction.
            numStr = Convert.ToDouble(numStr).ToString("f15").ToString().TrimEnd('0').TrimEnd(CanvasControl.sep);
            denumStr = Convert.ToDouble(denumStr).ToString("f15").ToString().TrimEnd('0').TrimEnd(CanvasControl.sep);
            GraphDrob numdenum;
            if ((numStr.ToString().Split(CanvasControl.sep).Length == 2))
                numdenum = new GraphDrob(Convert.ToDouble(numStr.Replace(CanvasControl.sep.ToString(), "")), Convert.ToDouble(denumStr) * (Math.Pow(10, numStr.Split(CanvasControl.sep)[1].Length)));
            else numdenum = new GraphDrob(Convert.ToDouble(numStr), Convert.ToDouble(denumStr));
            numerator = numdenum.numerator;
            denumerator = numdenum.denumerator;
        }
        public GraphDrob(double numerator, double denumerator)
        {
            // Reduction is skipped when either part is 0 or 1.
            if ((denumerator != 0) && (denumerator != 1) && (numerator != 0) && (numerator != 1))
            {
                double c0 = Math.Abs(numerator);
                double c1 = Math.Abs(denumerator);

                // The loop runs Euclid's algorithm on remainders until one value is zero, so c0 +
                // c1 is the divisor. Example: 6 and 4 go to 2, 4 and then to 2, 0, giving 3/2. A
                // NaN stops the loop.
                while ((c0 != 0) && (c1 != 0) && (!double.IsNaN(c0)) && (!double.IsNaN(c1)))
                    if (c0 > c1) c0 %= c1;
                    else c1 %= c0;

                numerator /= (c0 + c1);
                denumerator /= (c0 + c1);
            }

            // (3, -4) is stored as -3/4.
            this.numerator = denumerator > 0 ? numerator : -numerator;
            this.denumerator = denumerator > 0 ? denumerator : -denumerator;

        }

        // Преобразует значение типа Int в значение типа GraphDrob.
        public static implicit operator GraphDrob(int value)
        {
            return new GraphDrob(value, 1);
        }

        // Преобразует значение типа Double в значение типа GraphDrob.
        public static implicit operator GraphDrob(double value)
        {
            return new GraphDrob(value, 1);
        }

        // Перегрузка арифметических операторов.

        // Операция сложения двух дробей.
        public static GraphDrob operator +(GraphDrob c1, GraphDrob c2)
        {
            GraphDrob value = new GraphDrob(c1.numerator * c2.denumerator + c2.numerator * c1.denumerator, c1.denumerator * c2.denumerator);
            return value;
        }

        // Операция вычитания двух дробей.
        public static GraphDrob operator -(GraphDrob c1, GraphDrob c2)
        {
            GraphDrob value = new GraphDrob(c1.numerator * c2.denumerator - c2.numerator * c1.denumerator, c1.denumerator * c2.denumerator);
            return value;
        }

        public static GraphDrob operator -(GraphDrob c1)
        {
            return new GraphDrob(-c1.numerator, c1.denumerator);
        }

        // Операция умножения двух дробей.
        public static GraphDrob operator *(GraphDrob c1, GraphDrob c2)
        {
            GraphDrob value = new GraphDrob(c1.numerator * c2.numerator, c1.denumerator * c2.denumerator);
            return value;
        }

        // Операция деления двух дробей.
        public static GraphDrob operator /(GraphDrob c1, GraphDrob c2)
        {
            // Throws the Lang[57] text for a zero divisor; otherwise multiplies by the reciprocal.
            if ((c2.numerator == 0) || (c1.denumerator == 0)) throw new Exception(CanvasControl.Lang[57]);
            return new GraphDrob(c1.numerator * c2.denumerator, c2.numerator * c1.denumerator);
        }

        /// <summary>
        /// Both conversions round the quotient to 14 decimal places.
        /// </summary>
        public double ToDouble() { return Math.Round(numerator / denumerator, 14); }
        public override string ToString() { return Convert.ToString(Math.Round(numerator / denumerator, 14)); }

        public double numerator;
        public double denumerator;

    }
}
