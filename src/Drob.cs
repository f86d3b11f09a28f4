using System;
using System.Windows.Forms;

namespace BelreRex
{
    /// <summary>
    /// Обыкновенные дроби, дроби
    /// </summary>
    public class Drob
    {
        /// <summary>
        /// Static, so the display mode set by ToString(FractionType) applies to every instance and
        /// every later call.
        /// </summary>
        public static FractionType fraction; //Вывод обыкновенной дроби
        public static bool autoOut; //Нужно вывести дробь, или же оставить дробью
        /// <summary>
        /// Used both as the number of decimal places when rounding and as the Auto threshold for
        /// the length of the rounded denominator.
        /// </summary>
        public static int num; //Количество знаков после запятой
        public SuperLong numerator; //Числитель
        public SuperLong denumerator; //Знаменатель

        public Drob()
            : this(new SuperLong(0), new SuperLong(1))
        {
        }
        /// <summary>
        /// Создание копии дроби
        /// </summary>
        public Drob(Drob numdenum)
            : this(numdenum.numerator, numdenum.denumerator)
        {
        }
        /// <summary>
        /// Создать дробь из десятичных чисел
        /// </summary>
        public Drob(double numDec, double denumDec)
            : this(numDec.ToString(), denumDec.ToString())
        {
        }
        /// <summary>
        /// Создать дробь из строкового представления числа
        /// </summary>
        public Drob(string numStr, string denumStr)
        {
            // Normalizes through double with 15 decimals and strips trailing zeros and the
            // separator, e.g. 2.5 gives "2.5" and 3 gives "3".
            numStr = Convert.ToDouble(numStr).ToString("f15").ToString().TrimEnd('0').TrimEnd(CanvasControl.sep);
            denumStr = Convert.ToDouble(denumStr).ToString("f15").ToString().TrimEnd('0').TrimEnd(CanvasControl.sep);

            Drob temp;
            //Если нужно обработать дробь
            if (numStr.ToString().Split(',', '.').Length == 2)
            {
                // Moves the decimal part into the denominator: 2.5 over 1 becomes 25 over 1*10^1,
                // which the constructor reduces to 5/2.
                temp = new Drob(new SuperLong(numStr.Replace(CanvasControl.sep.ToString(), ""), 10), new SuperLong(denumStr, 10) * (new SuperLong(10) ^ new SuperLong(numStr.Split(CanvasControl.sep)[1].Length)));
            }
            //В противном случае
            else
            {
                temp = new Drob(new SuperLong(numStr, 10), new SuperLong(denumStr, 10));
            }
            // The reducing constructor builds the result, so its parts are copied here.
            this.numerator = temp.numerator;
            this.denumerator = temp.denumerator;
        }
        /// <summary>
        /// Создать дробь из SuperLong'ов
        /// </summary>
        public Drob(SuperLong numerator, SuperLong denumerator)
        {
            //Возможно сокращение дроби
            if (denumerator != 0 && denumerator != 1 && numerator != 0 && numerator != 1)
            {
                // Euclid's algorithm. When the loop ends one of a and b is zero, so a + b is the
                // GCD, e.g. 6/4: a = 6 % 4 = 2, b = 4 % 2 = 0, GCD 2, result 3/2.
                SuperLong a, b;
                a = numerator.abs();
                b = denumerator.abs();

                while (a != 0 && b != 0)
                    if (a > b) a %= b;
                    else b %= a;

                numerator /= a + b;//Числитель на наибольший общий делитель
                denumerator /= a + b;//Знаменатель на набольший общий делитель
            }
            // Keeps the sign on the numerator with a positive denominator; ToString and ToEI read
            // the sign only from the numerator.
            this.numerator = denumerator > 0 ? numerator : -numerator;
            this.denumerator = denumerator > 0 ? denumerator : -denumerator;
        }
        /// <summary>
        /// Целое в дробь
        /// </summary>
        public static implicit operator Drob(int value)
        {
            return new Drob(value, 1);
        }
        /// <summary>
        /// Десятичное в дробь
        /// </summary>
        public static implicit operator Drob(double value)
        {
            return new Drob(value, 1);
        }
        /// <summary>
        /// Сложение
        /// </summary>
        public static Drob operator +(Drob c1, Drob c2)
        {
            // Cross-multiplies without a common denominator; the constructor reduces the result.
            return new Drob(c1.numerator * c2.denumerator + c2.numerator * c1.denumerator, c1.denumerator * c2.denumerator);
        }
        /// <summary>
        /// Вычитание
        /// </summary>
        public static Drob operator -(Drob c1, Drob c2)
        {
            return new Drob(c1.numerator * c2.denumerator - c2.numerator * c1.denumerator, c1.denumerator * c2.denumerator);
        }
        /// <summary>
        /// Унарный минус
        /// </summary>
        public static Drob operator -(Drob c1)
        {
            return new Drob(-c1.numerator, c1.denumerator);
        }
        /// <summary>
        /// Умножение
        /// </summary>
        public static Drob operator *(Drob c1, Drob c2)
        {
            return new Drob(c1.numerator * c2.numerator, c1.denumerator * c2.denumerator);
        }
        /// <summary>
        /// Деление
        /// </summary>
        public static Drob operator /(Drob c1, Drob c2)
        {
            // The message is the same text ToString returns for a zero denominator.
            if (c2.numerator == 0 || c1.denumerator == 0)
                throw new Exception(CanvasControl.Lang[57]);
            // A negative divisor gives a negative denominator here, which the constructor moves to
            // the numerator.
            return new Drob(c1.numerator * c2.denumerator, c2.numerator * c1.denumerator);
        }
        /// <summary>
        /// Преобразование дроби в целое 
        /// </summary>
        public int ToInt()
        {
            // Goes through double, so very long values lose precision, and Convert.ToInt32 rounds
            // halves to even (5/2 gives 2, 7/2 gives 4).
            return Convert.ToInt32(Convert.ToDouble(numerator.ToString()) / Convert.ToDouble(denumerator.ToString()));
        }
        /// <summary>
        /// Преобразовать дробь в строку
        /// </summary>
        public string ToString(FractionType ft)
        {
            // Changes the shared static mode, not just this call.
            fraction = ft;
            return ToString();
        }
        /// <summary>
        /// Преобразует дробь в EquImage[]
        /// </summary>
        public EquImage[] ToEI()
        {
            //Если дробь целая
            if (denumerator == 1)
                //Если число отрицательное
                if (numerator < 0)
                    return new EquImage[] { new EquImage("0", EquType.Operand, 0), 
                                    new EquImage((-numerator).ToString(), EquType.Operand, 0), 
                                        new EquImage("-", EquType.Operator, 2) };
                //Если положительное, вернем массив состоящий из одного EquImage
                else
                    return new EquImage[] { new EquImage(numerator.ToString(), EquType.Operand, 0) };
            //А если дробь, а не целое
            else
                //Если числитель меньше нуля, то вернем массив из 5 EquImage'ей
                if (numerator < 0)
                    return new EquImage[] {new EquImage("0", EquType.Operand, 0), 
                                           new EquImage((-numerator).ToString(), EquType.Operand, 0),
                                           new EquImage(denumerator.ToString(), EquType.Operand, 0),
                                           new EquImage("/", EquType.Operator, 2),
                                           new EquImage("-", EquType.Operator, 2)};
                //А если положительный, то вернем массив из 3 EquImage'ей
                else
                    return new EquImage[] {new EquImage(numerator.ToString(), EquType.Operand, 0), 
                                           new EquImage(denumerator.ToString(), EquType.Operand, 0),
                                           new EquImage("/", EquType.Operator, 2)};
        }
        /// <summary>
        /// Преобразовать дробь в строку
        /// </summary>
        public override string ToString()
        {
            string strnum = numerator.ToString();
            string strdenum = denumerator.ToString();
            Drob drob = new Drob(numerator, denumerator);
            try
            {
                // A gap of 16 or more digits makes the quotient too large or too small for a
                // useful rounded double; any conversion failure keeps the exact fraction.
                if (Math.Abs(strnum.Length - strdenum.Length) < 16)
                    drob = new Drob(
                        Math.Round(Convert.ToDouble(strnum) / Convert.ToDouble(strdenum), num)
                    , 1);
            }
            catch { }
            // In Auto mode a rounded denominator with at most num-1 digits is shown as a fraction:
            // with num = 4, 1/2 stays 1/2, while 1/3 rounds to 3333/10000 and is shown as a
            // decimal.
            string drobnumerator = drob.numerator.ToString();
            string drobdenominator = drob.denumerator.ToString();

            //Нужно ли вывести автоматически
            if (fraction == FractionType.Auto)
                if (drobdenominator.Length <= num - 1)
                    autoOut = false;
                else
                    autoOut = true;

            //Если округленная дробь не длиннее исходной, возьмем ее
            if (strnum.Length >= drobnumerator.Length && strdenum.Length >= drobdenominator.Length)
            {
                // The rounded form is used only if neither part got longer; otherwise autoOut is
                // cleared so Auto shows the exact fraction.
                strnum = drobnumerator;
                strdenum = drobdenominator;
            }
            else
                autoOut = false;
            //Если знаменатель равен нулю, то вернем ошибку
            if (strdenum == "0") return CanvasControl.Lang[57];
            else
                //Если числитель равен нулю
                if (strnum == "0") return "0";
            else
                //Если знаменатель равен 1
                if (strdenum == "1") return strnum;
            else
                    if (fraction == FractionType.Fraction || (fraction == FractionType.Auto && !autoOut))
                        //То выведем дробь
                        return ((strnum.StartsWith("-")) ? "-{" + strnum.TrimStart('-') : "{" + strnum) + "}/{" + strdenum + "}";
                    else
                    {
                        //Иначе выведем выражение
                        if (strnum.Length - strdenum.Length > 307)
                            return Double.PositiveInfinity.ToString();
                        // 307 digits is about the double exponent limit, so the quotient rounds to
                        // zero.
                        if (strdenum.Length - strnum.Length > 307)
                            return "0";
                        // Cuts a digit from both parts together until each fits a double; the
                        // ratio stays roughly the same.
                        if (strnum.Length > 307 || strdenum.Length > 307)
                            for (; strnum.Length > 307 || strdenum.Length > 307; strnum = Convert.ToString(new SuperLong(strnum, 10) / 10), strdenum = Convert.ToString(new SuperLong(strdenum, 10) / 10)) ;
                        return Convert.ToString(Math.Round(Convert.ToDouble(strnum) / Convert.ToDouble(strdenum), num));
                    }
        }
    }
}
