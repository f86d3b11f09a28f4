/*
 * Implements a matrix of Complex entries that acts as the program's general value: a 1x1 matrix
 * stands for a scalar, so the arithmetic operators combine same-shaped matrices entry by entry,
 * broadcast a 1x1 operand over every entry, or throw an exception with a message from
 * CanvasControl.Lang. One-argument functions such as Sin, Ln and Arg accept only 1x1 matrices and
 * pass their single entry to the matching Complex method. Determinant, minors, cofactors, inverse
 * and rank all go through MatDec, a fraction-free Gaussian elimination over two working arrays.
 * MatDec leaves its results in the instance fields det and rank, and Determinant, Minor and Alg
 * read det right after the call.
 */
using System;

namespace BelreRex
{
    public partial class Matrix
    {
        /// <summary>
        /// Backing array, indexed [row, column]. The constructors store the caller's array without
        /// copying it, so a matrix and its source can share entries.
        /// </summary>
        public Complex[,] unit;

        /// <summary>
        /// Shares units' array rather than copying it; a change to an entry through either object
        /// shows in both.
        /// </summary>
        public Matrix(Matrix units) : this(units.unit) { }
        /// <summary>
        /// Working state for MatDec, set to 1 at each call. det accumulates the diagonal product
        /// and the cofactor sign. detrev accumulates the factors introduced by row scaling and
        /// swaps.
        /// </summary>
        private Complex detrev = new Complex(1, 0);
        private Complex det = new Complex(1, 0);
        /// <summary>
        /// Written only by MatDec's rank path, which sets it to the count of nonzero rows; the
        /// initial 1 is never read by the methods here.
        /// </summary>
        private int rank = 1;
        public Matrix(Complex[,] unit)
        {
            this.unit = unit;
        }

        /// <summary>
        /// Lets an int stand wherever a Matrix is expected, as a 1x1 matrix whose entry has real
        /// part value and imaginary part 0; 3 becomes a 1x1 matrix holding 3.
        /// </summary>
        public static implicit operator Matrix(int value) { Complex[,] unitA = new Complex[1, 1]; unitA[0, 0] = new Complex((double)value, 0); return new Matrix(unitA); }

        /// <summary>
        /// c3 is sized to the larger row count and the larger column count. Equal shapes give
        /// entry-by-entry sums, a 1x1 operand is added to every entry of the other, and any other
        /// pair of shapes throws Lang[60].
        /// </summary>
        public static Matrix operator +(Matrix c1, Matrix c2)
        {
            Matrix c3 = new Matrix(new Complex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1))
            {
                // Two 1x1 operands skip this loop and are handled by the last scalar branch below.
                if (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1)
                {
                    for (int i = 0; i < c3.unit.GetLength(1); i++)
                    {
                        for (int j = 0; j < c3.unit.GetLength(0); j++)
                        {
                            c3.unit[j, i] = c1.unit[j, i] + c2.unit[j, i];
                        }
                    }
                    return c3;
                }
            }
            // When one side is 1x1, the maximum of 1 and the other side's size gives c3 exactly
            // the other operand's shape, so the loops cover every entry of that operand.
            if (c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) * c2.unit.GetLength(1) != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[0, 0] + c2.unit[j, i];
                    }
                }
            }
            else if (c2.unit.GetLength(0) * c2.unit.GetLength(1) == 1 && c1.unit.GetLength(0) * c1.unit.GetLength(1) != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[j, i] + c2.unit[0, 0];
                    }
                }
            }
            else if (c2.unit.GetLength(0) * c2.unit.GetLength(1) == 1 && c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1) c3.unit[0, 0] = c1.unit[0, 0] + c2.unit[0, 0];
            else throw new Exception(CanvasControl.Lang[60]);
            return c3;
        }
        /// <summary>
        /// Mirrors operator + case by case. Operand order is kept when broadcasting, so a scalar 10
        /// minus a matrix with entries 1 and 2 gives entries 9 and 8.
        /// </summary>
        public static Matrix operator -(Matrix c1, Matrix c2)
        {
            Matrix c3 = new Matrix(new Complex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if (c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1))
            {
                if (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1)
                {
                    for (int i = 0; i < c3.unit.GetLength(1); i++)
                    {
                        for (int j = 0; j < c3.unit.GetLength(0); j++)
                        {
                            c3.unit[j, i] = c1.unit[j, i] - c2.unit[j, i];
                        }
                    }
                    return c3;
                }
            }
            if (c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) * c2.unit.GetLength(1) != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[0, 0] - c2.unit[j, i];
                    }
                }
            }
            else if (c2.unit.GetLength(0) * c2.unit.GetLength(1) == 1 && c1.unit.GetLength(0) * c1.unit.GetLength(1) != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[j, i] - c2.unit[0, 0];
                    }
                }
            }
            else if (c2.unit.GetLength(0) * c2.unit.GetLength(1) == 1 && c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1) c3.unit[0, 0] = c1.unit[0, 0] - c2.unit[0, 0];
            else throw new Exception(CanvasControl.Lang[60]);
            return c3;
        }
        /// <summary>
        /// Handles the ordinary row-by-column product, then broadcast scaling by a 1x1 operand,
        /// then the dot product of two equal-length column vectors. Any other shape pair throws
        /// Lang[61].
        /// </summary>
        public static Matrix operator *(Matrix c1, Matrix c2)
        {
            Matrix c3 = new Matrix(new Complex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            if (c1.unit.GetLength(1) == c2.unit.GetLength(0))
            {
                // A 1x1 left operand also meets the column-equals-row test whenever c2 has one
                // row; it is sent on to the scalar branches instead.
                if (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1)
                {
                    // The product's shape is c1's rows by c2's columns, not the maximum taken
                    // above; a 2x3 times a 3x1 gives a 2x1 result.
                    c3 = new Matrix(new Complex[c1.unit.GetLength(0), c2.unit.GetLength(1)]);
                    for (int i = 0; i < c3.unit.GetLength(1); i++)
                    {
                        for (int j = 0; j < c3.unit.GetLength(0); j++)
                        {
                            c3.unit[j, i] = new Complex(0, 0);
                            for (int k = 0; k < c1.unit.GetLength(1); k++)
                                c3.unit[j, i] += c1.unit[j, k] * c2.unit[k, i];
                        }
                    }
                    return c3;
                }
            }
            // Length counts every element of the two-dimensional array, so this is the same 1x1
            // test as the rows times columns checks in operator +.
            if (c1.unit.Length == 1 && c2.unit.Length != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[0, 0] * c2.unit[j, i];
                    }
                }
            }
            else if (c2.unit.Length == 1 && c1.unit.Length != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[j, i] * c2.unit[0, 0];
                    }
                }
            }
            else if (c2.unit.Length == 1 && c1.unit.Length == 1) c3.unit[0, 0] = c1.unit[0, 0] * c2.unit[0, 0];
            else
            {
                // Two column vectors of equal length, which cannot meet the row-by-column rule
                // unless they have one row, give their plain dot product without conjugation;
                // [1;2;3] with [4;5;6] gives 4 + 10 + 18 = 32 as a 1x1 matrix.
                if (c2.unit.GetLength(1) == 1 && c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) == c1.unit.GetLength(0))
                {
                    Complex k = new Complex(0, 0);
                    for (int i = 0; i < c3.unit.GetLength(0); i++)
                    {
                        k += c1.unit[i, 0] * c2.unit[i, 0];
                    }
                    Complex[,] newUnits = new Complex[1, 1]; newUnits[0, 0] = k;
                    return new Matrix(newUnits);
                }
                else throw new Exception(CanvasControl.Lang[61]);
            }
            return c3;
        }
        /// <summary>
        /// Division by a non-scalar is multiplication by its inverse from ToReverse, so c2 must be
        /// square and nonsingular. A same-shaped pair gives c1 times the inverse of c2, and a 1x1
        /// c1 scales that inverse.
        /// </summary>
        public static Matrix operator /(Matrix c1, Matrix c2)
        {
            Matrix c3 = new Matrix(new Complex[Math.Max(c1.unit.GetLength(0), c2.unit.GetLength(0)), Math.Max(c1.unit.GetLength(1), c2.unit.GetLength(1))]);
            // In this branch c3 is replaced by the product, so its shape comes from operator *,
            // not from the maximum taken above.
            if ((c1.unit.GetLength(0) == c2.unit.GetLength(0) && c1.unit.GetLength(1) == c2.unit.GetLength(1) && (c1.unit.GetLength(0) != 1 || c1.unit.GetLength(1) != 1)) ||
                (c1.unit.GetLength(0) * c1.unit.GetLength(1) == 1 && c2.unit.GetLength(0) * c2.unit.GetLength(1) != 1)) c3 = c1 * c2.ToReverse();
            else if (c2.unit.Length == 1 && c1.unit.Length != 1)
            {
                for (int i = 0; i < c3.unit.GetLength(1); i++)
                {
                    for (int j = 0; j < c3.unit.GetLength(0); j++)
                    {
                        c3.unit[j, i] = c1.unit[j, i] / c2.unit[0, 0];
                    }
                }
            }
            else if (c2.unit.Length == 1 && c1.unit.Length == 1) c3.unit[0, 0] = c1.unit[0, 0] / c2.unit[0, 0];
            else
            {
                // A non-square divisor is reported with Lang[62]; a square divisor of a shape that
                // cannot be combined with c1 gets Lang[61].
                if (c2.unit.GetLength(0) != c2.unit.GetLength(1)) throw new Exception(CanvasControl.Lang[62]);
                else throw new Exception(CanvasControl.Lang[61]);
            }
            return c3;
        }
        public static bool operator ==(Matrix c1, Matrix c2) { return c1.Equals(c2); }
        public static bool operator !=(Matrix c1, Matrix c2) { return !c1.Equals(c2); }

        /// <summary>
        /// Compares array references, not entries: two matrices are equal only when they hold the
        /// same Complex[,] object, as after the copy constructor. An argument that is not a Matrix
        /// fails at the cast.
        /// </summary>
        public override bool Equals(object value)
        {
            Matrix a = (Matrix)value;
            if (unit != a.unit) return false;
            else return true;
        }

        /// <summary>
        /// Hashes the text from ToString, so the hash is built from the entries and the shape.
        /// </summary>
        public override int GetHashCode() { return ToString().GetHashCode(); }

        /// <summary>
        /// Builds a columns-by-rows array with entry [i, j] taken from [j, i]; a 2x3 matrix becomes
        /// a 3x2 one.
        /// </summary>
        public Matrix ToTransponent()
        {
            Matrix transMatrix = new Matrix(new Complex[unit.GetLength(1), unit.GetLength(0)]);
            for (int i = 0; i < unit.GetLength(1); i++)
            {
                for (int j = 0; j < unit.GetLength(0); j++)
                {
                    transMatrix.unit[i, j] = unit[j, i];
                }
            }
            return transMatrix;
        }

        /// <summary>
        /// A 1x1 matrix prints as its entry alone. Larger ones list the entries row by row, each
        /// followed by a semicolon, then the row and column counts; a 2x2 matrix with entries a, b,
        /// c, d prints as mat{a;b;c;d;2;2}.
        /// </summary>
        public override string ToString()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                return unit[0, 0].ToString();
            }
            else
            {
                string st = "mat{";
                for (int i = 0; i < unit.GetLength(0); i++)
                {
                    for (int j = 0; j < unit.GetLength(1); j++)
                        st += unit[i, j].ToString() + ";";
                }
                st += unit.GetLength(0) + ";" + unit.GetLength(1) + "}";
                return st;
            }
        }

        /// <summary>
        /// Cross product of two 3x1 column vectors. For (1,0,0) and (0,1,0) the three component
        /// formulas give 0*0-0*1, 0*0-1*0 and 1*1-0*0, so the result is (0,0,1). Row vectors and
        /// other sizes throw Lang[63].
        /// </summary>
        public Matrix VectorMulti(Matrix matrix)
        {
            if (unit.GetLength(0) == 3 && unit.GetLength(1) == 1 && matrix.unit.GetLength(0) == 3 && matrix.unit.GetLength(1) == 1)
            {
                Complex[,] newUnits = new Complex[3, 1];
                newUnits[0, 0] = unit[1, 0] * matrix.unit[2, 0] - unit[2, 0] * matrix.unit[1, 0];
                newUnits[1, 0] = unit[2, 0] * matrix.unit[0, 0] - unit[0, 0] * matrix.unit[2, 0];
                newUnits[2, 0] = unit[0, 0] * matrix.unit[1, 0] - unit[1, 0] * matrix.unit[0, 0];
                return new Matrix(newUnits);
            }
            else throw new Exception(CanvasControl.Lang[63]);
        }

        /// <summary>
        /// Like every one-argument function below (Ln through ACotH, and Arg), this accepts only a
        /// 1x1 matrix, applies the Complex method to its entry and returns a new 1x1 matrix; any
        /// other size throws Lang[64].
        /// </summary>
        public Matrix Sign()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Sign();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        /// <summary>
        /// Index i counts from 1, so Row(1) reads array row 0. The result is a 1 by columns matrix,
        /// and i below 1 or above the row count throws Lang[68].
        /// </summary>
        public Matrix Row(int i)
        {
            if (unit.GetLength(0) < i || i < 1) throw new Exception(CanvasControl.Lang[68]);
            Matrix transmatr = new Matrix(new Complex[1, unit.GetLength(1)]);
            for (int k = 0; k < unit.GetLength(1); k++) transmatr.unit[0, k] = unit[i - 1, k];
            return transmatr;
        }

        /// <summary>
        /// Index i counts from 1 and the result is a rows by 1 column; out-of-range i throws
        /// Lang[68].
        /// </summary>
        public Matrix Col(int i)
        {
            if (unit.GetLength(1) < i || i < 1) throw new Exception(CanvasControl.Lang[68]);
            Matrix transmatr = new Matrix(new Complex[unit.GetLength(0), 1]);
            for (int k = 0; k < unit.GetLength(0); k++) transmatr.unit[k, 0] = unit[k, i - 1];
            return transmatr;
        }

        /// <summary>
        /// Both indexes count from 1 and are checked against their own dimension before the entry
        /// at [i-1, j-1] is read.
        /// </summary>
        public Matrix El(int i, int j)
        {
            if (unit.GetLength(0) < i || unit.GetLength(1) < j || i < 1 || j < 1) throw new Exception(CanvasControl.Lang[68]);
            return new Matrix(unit[i - 1, j - 1]);
        }

        /// <summary>
        /// Returns the row count as a 1x1 matrix; Cols below does the same for the column count.
        /// </summary>
        public Matrix Rows()
        {
            Complex[,] newmatr = new Complex[1, 1]; newmatr[0, 0] = unit.GetLength(0);
            return new Matrix(newmatr);
        }

        public Matrix Cols()
        {
            Complex[,] newmatr = new Complex[1, 1]; newmatr[0, 0] = unit.GetLength(1);
            return new Matrix(newmatr);
        }

        public Matrix Ln()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Ln();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        /// <summary>
        /// Only entry [0, 0] of Base is used, and Base's size is not checked, so a larger Base
        /// contributes just its first entry.
        /// </summary>
        public Matrix Log(Matrix Base)
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Log(Base.unit[0, 0]);
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix Sin()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Sin();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix Re()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].RE();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix Im()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].IM();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix Cos()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Cos();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix Tan()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Tan();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix Cot()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].Cot();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ASin()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ASin();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ACos()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ACos();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ATan()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ATan();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ACot()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ACot();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix SinH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].SinH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix CosH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].CosH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix TanH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].TanH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix CotH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].CotH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ASinH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ASinH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ACosH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ACosH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ATanH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ATanH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        public Matrix ACotH()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = unit[0, 0].ACotH();
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        /// <summary>
        /// Sums the main diagonal of a square matrix into a 1x1 result; a non-square matrix throws
        /// Lang[65].
        /// </summary>
        public Matrix Trace()
        {
            if (unit.GetLength(0) == unit.GetLength(1))
            {
                Complex a = new Complex();
                for (int i = 0; i < unit.GetLength(1); i++) a += unit[i, i];
                Complex[,] newMatr = new Complex[1, 1]; newMatr[0, 0] = a;
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[65]);
        }

        /// <summary>
        /// Three shapes are handled: a 1x1 matrix gives the modulus of its entry, a column vector
        /// gives its Euclidean length through Sys raised to 0.5, and any other shape, including a
        /// row vector, gives a same-shaped matrix of entry moduli.
        /// </summary>
        public Matrix Abs()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = new Complex(unit[0, 0].Abs(), new Drob());
                return new Matrix(newMatr);
            }
            else if (unit.GetLength(1) == 1)
            {
                Complex c = new Complex(0, 0);
                // Sums the squared moduli, each entry times its conjugate. For entries 3 and 4i the
                // sum is 25 before it is passed to Sys with 0.5.
                for (int i = 0; i < unit.GetLength(0); i++) c += unit[i, 0] * new Complex(unit[i, 0].Re, -unit[i, 0].Im);
                Matrix[] newMatrs = new Matrix[1];
                Complex[,] newMatr = new Complex[1, 1]; newMatr[0, 0] = c;
                newMatrs[0] = new Matrix(newMatr);
                return new Sys(new Sys(newMatrs) ^ new Complex(0.5, 0)).matrix[0];
            }
            else
            {
                Matrix transmatr = new Matrix(new Complex[unit.GetLength(0), unit.GetLength(1)]);
                for (int i = 0; i < unit.GetLength(1); i++)
                {
                    for (int j = 0; j < unit.GetLength(0); j++)
                        transmatr.unit[j, i] = new Complex(unit[j, i].Abs(), new Drob());
                }
                return transmatr;
            }
        }

        public Matrix Arg()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1)
            {
                Complex[,] newMatr = new Complex[1, 1];
                newMatr[0, 0] = new Complex(unit[0, 0].Arg(), new Drob());
                return new Matrix(newMatr);
            }
            else throw new Exception(CanvasControl.Lang[64]);
        }

        /// <summary>
        /// Accepts only a 1x1 entry with zero imaginary numerator, real denominator exactly 1 and
        /// non-negative real numerator, then multiplies 1 through n in SuperLong. For 5 the loop
        /// gives 1*2*3*4*5 = 120, and for 0 the loop does not run and the result is 1.
        /// </summary>
        public Matrix Factorial()
        {
            if ((unit.GetLength(0) * unit.GetLength(1)) == 1 && unit[0, 0].Im.numerator == 0 && unit[0, 0].Re.denumerator == 1 && unit[0, 0].Re.numerator >= 0)
            {
                SuperLong a = 1;
                for (SuperLong i = 1; i <= unit[0, 0].Re.numerator; i++) a = a * i;
                return new Matrix(new Drob(a, 1));
            }
            else throw new Exception(CanvasControl.Lang[66]);
        }

        /// <summary>
        /// type picks the job: det gives the determinant in det, minor and alg give the determinant
        /// of the submatrix without row and column (alg with the cofactor sign), vminor returns
        /// that submatrix, obr returns the inverse and rank returns the rank. pair holds the
        /// working rows and pair2 a copy of them as they stood before the latest step, which Gauss
        /// and the row swaps read from.
        /// </summary>
        private Matrix MatDec(string type, int row, int col)
        {
            // Every type except rank needs a square matrix.
            if (type == "det" || type == "alg" || type == "vminor" || type == "minor" || type == "obr")
                if (unit.GetLength(0) != unit.GetLength(1)) throw new Exception(CanvasControl.Lang[65]);
            int nrow = unit.GetLength(0), ncol = unit.GetLength(1);
            det = new Complex(1, 0);
            detrev = new Complex(1, 0);
            // The inverse works on the augmented matrix [A | I], which has twice as many columns.
            if (type == "obr") ncol = unit.GetLength(1) * 2;

            if (type == "vminor" || type == "minor" || type == "alg")
            {
                // Minor types work on the matrix left after deleting one row and one column.
                ncol--;
                nrow--;
            }
            Complex[,] pair = new Complex[nrow, ncol];
            Complex[,] pair2 = new Complex[nrow, ncol];
            Complex[,] newMatr2 = new Complex[1, 1];

            if (type == "vminor" || type == "minor" || type == "alg")
            {
                // Cofactor sign (-1)^(row+col) is the starting value of det, so the diagonal
                // product is multiplied into it; row 1, column 2 starts det at -1.
                if (type == "alg") det = new Complex(Math.Pow(-1, row + col), 0);
                int I = 0, J = 0;
                for (int j = 0; j < ncol + 1; j++)
                {
                    I = 0;
                    if (j == col - 1) continue;
                    for (int i = 0; i < nrow + 1; i++)
                    {
                        if (i == row - 1) continue;
                        pair2[I, J] = pair[I, J] = unit[i, j];
                        I++;
                    }
                    J++;
                }
                if (type == "vminor") return new Matrix(pair);
                // After the submatrix is copied, minor and alg continue exactly as a determinant
                // of that submatrix.
                type = "det";
            }
            else if (type == "rank")
            {
                for (int j = 0; j < ncol; j++)
                    for (int i = 0; i < nrow; i++)
                        pair2[i, j] = pair[i, j] = unit[i, j];
            }
            else
            {
                for (int j = 0; j < ncol; j++)
                {
                    for (int i = 0; i < nrow; i++)
                    {
                        // For det, ncol equals nrow and only the first case applies. For obr on a
                        // 2x2 [a b; c d] this builds rows [a b 1 0] and [c d 0 1].
                        if (j < nrow) pair2[i, j] = pair[i, j] = unit[i, j];
                        else if (j == nrow + i) pair2[i, j] = pair[i, j] = new Complex(1, 0);
                        else pair2[i, j] = pair[i, j] = new Complex(0, 0);
                    }
                }
            }

            for (int i = 0; i < nrow; i++)
            {
                // For rank, a column with no nonzero entry from row i down is swapped with a later
                // one, which keeps the rank, so that row i gets a pivot while one is left.
                for (int c = i + 1; type == "rank" && c < ncol; c++)
                {
                    bool zero = true;
                    for (int r = i; r < nrow; r++) if (pair[r, i].ToString() != "0") zero = false;
                    if (!zero) break;
                    for (int r = 0; r < nrow; r++)
                    {
                        Complex t = pair[r, i];
                        pair2[r, i] = pair[r, i] = pair[r, c];
                        pair2[r, c] = pair[r, c] = t;
                    }
                }
                // Clears column i in every row below i. A zero test here means the entry's text is
                // exactly "0", and rows whose entry is already zero are skipped.
                for (int j = i + 1; j < nrow; j++)
                {
                    if (pair2[j, i].ToString() == "0") continue;
                    // With a zero pivot, the search runs from the bottom row up to row i for a row
                    // with a nonzero entry in column i. Row j qualifies, so a row is always found.
                    if (pair[i, i].ToString() == "0")
                    {
                        for (int p = 0; p < nrow - i; p++)
                        {
                            if (pair[nrow - 1 - p, i].ToString() != "0")
                            {
                                for (int k = 0; k < ncol; k++)
                                {
                                    // Both rows are rebuilt from pair2, which still holds the old
                                    // values, so writing row i first does not spoil the copy into
                                    // the other row.
                                    pair[i, k] = pair2[nrow - 1 - p, k];
                                    pair[nrow - 1 - p, k] = pair2[i, k];
                                }
                                // The same j is examined again against the new pivot, and pair2 is
                                // synced before that next pass reads it.
                                j--;
                                for (int l = 0; l < ncol; l++)
                                    for (int m = 0; m < nrow; m++) pair2[m, l] = pair[m, l];
                                // A row swap flips the determinant's sign, so the correction
                                // factor is negated and the later division restores the sign.
                                detrev = new Complex(-detrev.Re, -detrev.Im); break;
                            }
                        }
                    }
                    else pair = Gauss(pair, pair2, j, i, ncol, nrow, i).unit;
                }
            }
            // After elimination pair is upper triangular and each Gauss step has scaled a row by
            // its pivot; dividing by detrev removes those factors. For [2 1; 4 3] the diagonal
            // becomes 2 and 2, detrev is 2, and det = 4 / 2 = 2.
            for (int i = 0; i < nrow; i++) det *= pair[i, i];
            det = det / detrev;
            if (type == "obr")
            {
                // A zero determinant means no inverse exists, so obr stops with Lang[67].
                if (det.ToString() == "0" && type == "obr") throw new Exception(CanvasControl.Lang[67]);
                // Back phase: clears the entries above each pivot from the last column leftward,
                // again scaling the changed row by the pivot. For [2 1 1 0; 0 2 -4 2] row 0
                // becomes 2*[2 1 1 0] - 1*[0 2 -4 2] = [4 0 6 -2].
                for (int i = (nrow - 1); i >= 0; i--)
                {
                    for (int j = (i - 1); j >= 0; j--)
                    {
                        if (pair2[j, i].ToString() == "0" || pair[i, i].ToString() == "0") continue;
                        Gauss(pair, pair2, j, i, ncol, nrow, 0);
                    }
                }
                // Each row is divided by its own pivot so the left half becomes I. The divisor is
                // read from pair2, which is unchanged here, because pair[i, i] itself becomes 1 as
                // soon as the loop divides it; a zero pivot is skipped. The example gives rows [1
                // 0 1.5 -0.5] and [0 1 -2 1].
                for (int i = nrow - 1; i >= 0; i--) if (pair[i, i].ToString() != "1")
                    {
                        if (pair2[i, i].ToString() == "1" || pair2[i, i].ToString() == "0") continue;
                        for (int j = i; j < ncol; j++) pair[i, j] = pair[i, j] / pair2[i, i];
                    }
                // The inverse is the right half of the augmented rows, columns ncol/2 onward.
                if (type == "obr") newMatr2 = new Complex[nrow, ncol / 2];
                for (int j = 0; j < ncol; j++)
                    for (int i = 0; i < nrow; i++)
                        if (j >= ncol / 2) newMatr2[i, j - ncol / 2] = pair[i, j];
            }
            else
            {
                // Rank counts the rows that keep at least one nonzero entry after elimination.
                // Other types return the triangular form, which Determinant, Minor and Alg ignore
                // in favour of det.
                if (type == "rank")
                {
                    rank = 0;
                    for (int i = 0; i < nrow; i++)
                        for (int j = 0; j < ncol; j++)
                        {
                            if (pair[i, j].ToString() != "0")
                            {
                                rank++; break;
                            }
                        }
                    return new Matrix(rank);
                }
                else newMatr2 = pair;
            }
            return new Matrix(newMatr2);
        }

        /// <summary>
        /// One fraction-free elimination step: row y becomes pivot times row y minus its column-z
        /// entry times pivot row z, for columns k onward. Pivot row [2 1] and row [4 3] give 2*[4
        /// 3] - 4*[2 1] = [0 2].
        /// </summary>
        private Matrix Gauss(Complex[,] rev2, Complex[,] rev3, int y, int z, int ss, int pp, int k)
        {
            // The multiplier is read from rev3, the copy from before this step, because rev2[y, z]
            // is overwritten with 0 when l reaches z. Columns left of k are skipped; MatDec passes
            // k = i while clearing below a pivot and 0 while clearing above one.
            for (int l = k; l < ss; l++)
                rev2[y, l] = rev2[z, z] * rev3[y, l] - rev3[y, z] * rev2[z, l];
            // Row y was multiplied by the pivot, which multiplies the determinant by it; detrev
            // records the factor so MatDec can divide it out.
            detrev *= rev2[z, z];
            // Resyncs the whole copy so that the next step starts from equal arrays.
            for (int l = 0; l < ss; l++)
            {
                for (int m = 0; m < pp; m++) rev3[m, l] = rev2[m, l];
            }
            // The wrapper stores rev2 without copying it, so the caller's pair = ...unit
            // assignment keeps the same array it passed in.
            return new Matrix(rev2);
        }
        /// <summary>
        /// A matrix with more rows than columns is transposed first, which keeps the rank and
        /// ensures nrow is at most ncol, so pivot column i exists for every row i.
        /// </summary>
        public Matrix Rank()
        {
            if (unit.GetLength(0) > unit.GetLength(1)) return ToTransponent().MatDec("rank", 0, 0);
            else return MatDec("rank", 0, 0);
        }

        /// <summary>
        /// Inverse through the obr path; non-square input throws Lang[65] and singular input throws
        /// Lang[67].
        /// </summary>
        public Matrix ToReverse() { return MatDec("obr", 0, 0); }

        /// <summary>
        /// MatDec is called only to set det, which it resets on every call, so det is read straight
        /// after it; the matrix MatDec returns is discarded.
        /// </summary>
        public Matrix Determinant() { MatDec("det", 0, 0); Complex[,] newMatr = new Complex[1, 1]; newMatr[0, 0] = det; return new Matrix(newMatr); }
        /// <summary>
        /// Returns the submatrix with row and col deleted, both counted from 1. A matrix with fewer
        /// than 2 rows and fewer than 2 columns throws Lang[69].
        /// </summary>
        public Matrix VMinor(int row, int col)
        {
            if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1) throw new Exception(CanvasControl.Lang[68]);
            if (unit.GetLength(0) < 2 && unit.GetLength(1) < 2) throw new Exception(CanvasControl.Lang[69]);
            return MatDec("vminor", row, col);
        }
        /// <summary>
        /// Same checks as VMinor; the result is the determinant of that submatrix, read from det
        /// after MatDec.
        /// </summary>
        public Matrix Minor(int row, int col)
        {
            if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1) throw new Exception(CanvasControl.Lang[68]);
            if (unit.GetLength(0) < 2 && unit.GetLength(1) < 2) throw new Exception(CanvasControl.Lang[69]);
            MatDec("minor", row, col);
            Complex[,] newMatr = new Complex[1, 1]; newMatr[0, 0] = det; return new Matrix(newMatr);
        }
        /// <summary>
        /// Cofactor: the minor's determinant multiplied by the sign that MatDec places in det
        /// before elimination, so Alg(1, 2) of [a b; c d] gives -c.
        /// </summary>
        public Matrix Alg(int row, int col)
        {
            if (unit.GetLength(0) < row || unit.GetLength(1) < col || row < 1 || col < 1) throw new Exception(CanvasControl.Lang[68]);
            if (unit.GetLength(0) < 2 && unit.GetLength(1) < 2) throw new Exception(CanvasControl.Lang[69]);
            MatDec("alg", row, col);
            Complex[,] newMatr = new Complex[1, 1]; newMatr[0, 0] = det; return new Matrix(newMatr);
        }
    }
}
