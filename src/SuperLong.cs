/*
 * Wraps a BigInteger so that every value, whether parsed, converted or an operator result, passes
 * through one private constructor that rejects values wider than maxLength 32-bit words. Each
 * operator builds a new instance and leaves its operands unchanged.
 */
using System;
using System.Globalization;
using System.Numerics;

namespace BelreRex
{
    /// <summary>
    /// Целое произвольной длины для числителя и знаменателя Drob. Длина считается в 32-битных
    /// словах (dataLength, не меньше 1, у нуля тоже); значение длиннее maxLength слов - ошибка Lang[54].
    /// </summary>
    public class SuperLong
    {
        /// <summary>
        /// Static and writable, so one assignment changes the limit for every instance made
        /// afterwards; existing values are not rechecked.
        /// </summary>
        public static int maxLength = 70;
        private BigInteger value;

        public SuperLong(long value)
            : this((BigInteger)value)
        {
        }

        private SuperLong(BigInteger value)
        {
            this.value = value;
            if (dataLength > maxLength)
                throw new Exception(CanvasControl.Lang[54]);
        }

        /// <summary>
        /// Разбор десятичной строки (все вызовы передают radix 10), с необязательным минусом впереди.
        /// </summary>
        public SuperLong(string value, int radix)
            : this(Parse(value))
        {
        }

        private static BigInteger Parse(string value)
        {
            BigInteger res;
            // Surrounding white space is removed and only a leading sign is allowed, so "1,000",
            // "1e3" or "1.5" fail; the message ends with the rejected text.
            if (!BigInteger.TryParse(value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out res))
                throw new Exception(CanvasControl.Lang[46] + value);
            return res;
        }

        /// <summary>
        /// Число 32-битных слов модуля значения.
        /// </summary>
        public int dataLength
        {
            get
            {
                // Works on the magnitude, so a negative number counts like a positive one. The
                // loop drops high zero bytes, such as a sign byte, but keeps one byte, so zero
                // counts as one word. For example, 2^32 takes five bytes and (5 + 3) / 4 = 2
                // words, while 255 gives FF 00, which is trimmed to one byte and one word.
                byte[] b = BigInteger.Abs(value).ToByteArray();
                int n = b.Length;
                while (n > 1 && b[n - 1] == 0) n--;
                return (n + 3) / 4;
            }
        }

        public static implicit operator SuperLong(long value)
        {
            return new SuperLong(value);
        }

        /// <summary>
        /// Целая часть десятичного
        /// </summary>
        public static implicit operator SuperLong(double value)
        {
            // Truncates toward zero, so 3.9 becomes 3 and -2.7 becomes -2. NaN or an infinity
            // formats as text that Parse rejects.
            return new SuperLong(Math.Truncate(value).ToString("f0"), 10);
        }

        public static SuperLong operator +(SuperLong c1, SuperLong c2) { return new SuperLong(c1.value + c2.value); }
        public static SuperLong operator -(SuperLong c1, SuperLong c2) { return new SuperLong(c1.value - c2.value); }
        public static SuperLong operator *(SuperLong c1, SuperLong c2) { return new SuperLong(c1.value * c2.value); }
        /// <summary>
        /// BigInteger division truncates toward zero, and the remainder takes the dividend's sign:
        /// -7 / 2 is -3 and -7 % 2 is -1. A zero divisor throws DivideByZeroException.
        /// </summary>
        public static SuperLong operator /(SuperLong c1, SuperLong c2) { return new SuperLong(c1.value / c2.value); }
        public static SuperLong operator %(SuperLong c1, SuperLong c2) { return new SuperLong(c1.value % c2.value); }
        public static SuperLong operator -(SuperLong c1) { return new SuperLong(-c1.value); }
        public static SuperLong operator ++(SuperLong c1) { return new SuperLong(c1.value + 1); }

        /// <summary>
        /// Степень
        /// </summary>
        public static SuperLong operator ^(SuperLong c1, SuperLong c2)
        {
            // Negative exponents, or exponents that do not fit an int, give the length error
            // before any power is taken. A fitting exponent is raised in full, and the constructor
            // then checks the result.
            if (c2.value.Sign < 0 || c2.value > int.MaxValue)
                throw new Exception(CanvasControl.Lang[54]);
            return new SuperLong(BigInteger.Pow(c1.value, (int)c2.value));
        }

        public static bool operator ==(SuperLong c1, SuperLong c2) { return c1.value == c2.value; }
        public static bool operator !=(SuperLong c1, SuperLong c2) { return c1.value != c2.value; }
        public static bool operator <(SuperLong c1, SuperLong c2) { return c1.value < c2.value; }
        public static bool operator >(SuperLong c1, SuperLong c2) { return c1.value > c2.value; }
        public static bool operator <=(SuperLong c1, SuperLong c2) { return c1.value <= c2.value; }
        public static bool operator >=(SuperLong c1, SuperLong c2) { return c1.value >= c2.value; }

        public SuperLong abs()
        {
            return new SuperLong(BigInteger.Abs(value));
        }

        /// <summary>
        /// Целый квадратный корень (с округлением вниз) методом Ньютона.
        /// </summary>
        public SuperLong sqrt()
        {
            if (value.Sign <= 0)
                return new SuperLong(0);
            // Starting from the value itself, y < x holds until the estimate stops falling, which
            // happens at the floor of the root. For 10 the estimates are 10, 5, 3, and then (3 +
            // 10 / 3) / 2 = 3 ends the loop.
            BigInteger x = value, y = (x + 1) / 2;
            while (y < x)
            {
                x = y;
                y = (x + value / x) / 2;
            }
            return new SuperLong(x);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
