/*
 * Differentiates an expression token by token. DifDec converts the input to a token array, takes
 * the second-to-last token as the variable, and walks the tokens before it as a stack of Finish
 * entries, each holding a subexpression and its derivative. Operands are pushed, and DifPostfix
 * folds operators and functions into the top one or two entries, after which DifDec drops rev - 1
 * entries. SymbolIteration separately expands a sum or product over an integer range into one
 * token run.
 */
using System;
namespace BelreRex
{
	public class Dif
	{
		private EquImage[] image;
		/// <summary>
		/// Stack of partial results, sized to the token count, which bounds its height because each
		/// token pushes at most one entry.
		/// </summary>
		private Finish[] finish;
		private int finishNum;
		private int i;
		/// <summary>
		/// Name of the variable being differentiated by, taken from the second-to-last token.
		/// </summary>
		private string prm = "";
		public Dif()
		{
		}
		/// <summary>
		/// Works on the stack in place and leaves finishNum alone. Binary operators, Log and Sqrt
		/// write into finish[finishNum - 2] with the top entry as second argument, and one-argument
		/// functions overwrite the top. On Finish, ^ is the user-defined power operator, not
		/// exclusive or.
		/// </summary>
		private void DifPostfix(EquImage value)
		{
			if (value.type == EquType.Operator)
			{
				if (value.equ == "+")
				{
					finish[finishNum - 2] += finish[finishNum - 1];
					return;
				}
				if (value.equ == "-")
				{
					finish[finishNum - 2] -= finish[finishNum - 1];
					return;
				}
				if (value.equ == "*")
				{
					finish[finishNum - 2] *= finish[finishNum - 1];
					return;
				}
				if (value.equ == "/")
				{
					finish[finishNum - 2] /= finish[finishNum - 1];
					return;
				}
				if (value.equ == "^")
				{
					finish[finishNum - 2] ^= finish[finishNum - 1];
					return;
				}
				if (value.equ == "$")
				{
					throw new Exception(CanvasControl.Lang[1]);
				}
			}
			else
			{
				// A function token whose name matches no listed CanvasControl.Type entry throws,
				// with its own name put before Lang[42].
				if (value.type == EquType.Function)
				{
					if (value.equ == CanvasControl.Type[31])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Abs();
						return;
					}
					if (value.equ == CanvasControl.Type[3])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Ln();
						return;
					}
					if (value.equ == CanvasControl.Type[25])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Lg();
						return;
					}
					// Finish.Log's derivative treats the lower entry as the argument and the top
					// entry as the base.
					if (value.equ == CanvasControl.Type[26])
					{
						finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
						return;
					}
					if (value.equ == CanvasControl.Type[19])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Sin();
						return;
					}
					if (value.equ == CanvasControl.Type[20])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Cos();
						return;
					}
					if (value.equ == CanvasControl.Type[28])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Sqr();
						return;
					}
					// The lower entry is the radicand and the top entry the root degree, as
					// Finish.Sqrt's derivative reads them.
					if (value.equ == CanvasControl.Type[29])
					{
						finish[finishNum - 2] = finish[finishNum - 2].Sqrt(finish[finishNum - 1]);
						return;
					}
					if (value.equ == CanvasControl.Type[21])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Tan();
						return;
					}
					if (value.equ == CanvasControl.Type[22])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Cot();
						return;
					}
					if (value.equ == CanvasControl.Type[23])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Sec();
						return;
					}
					if (value.equ == CanvasControl.Type[24])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Cosec();
						return;
					}
					if (value.equ == CanvasControl.Type[4])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Sinh();
						return;
					}
					if (value.equ == CanvasControl.Type[5])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Cosh();
						return;
					}
					if (value.equ == CanvasControl.Type[6])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Tanh();
						return;
					}
					if (value.equ == CanvasControl.Type[7])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Coth();
						return;
					}
					if (value.equ == CanvasControl.Type[15])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Asin();
						return;
					}
					if (value.equ == CanvasControl.Type[16])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Acos();
						return;
					}
					if (value.equ == CanvasControl.Type[17])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Atan();
						return;
					}
					if (value.equ == CanvasControl.Type[18])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Acot();
						return;
					}
					if (value.equ == CanvasControl.Type[42])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Asec();
						return;
					}
					if (value.equ == CanvasControl.Type[43])
					{
						finish[finishNum - 1] = finish[finishNum - 1].Acsc();
						return;
					}
					throw new Exception(value.equ + CanvasControl.Lang[42]);
				}
			}
		}
		/// <summary>
		/// Needs at least two tokens after conversion, and the second-to-last must be a non-numeric
		/// operand. Every call resets all fields, so nothing carries over between calls.
		/// </summary>
		public Finish DifDec(EquImage[] value)
		{
            image = new OPZAlg(value).ToNumEI();
			finish = new Finish[image.Length];
			finishNum = 0;
			i = 0;
			prm = image[image.Length - 2].equ;
			if (prm == "#")
			{
				throw new Exception(CanvasControl.Lang[0]);
			}
			if (IsNumber.Check(prm) || image[image.Length - 2].type != EquType.Operand)
			{
				throw new Exception(CanvasControl.Lang[84]);
			}
			// Example with postfix x x *: each x pushes Finish(x) whose derivative reads as 1.
			// Then * folds them into x*x with derivative 1*x + x*1, and finishNum falls from 2 to
			// 1 if * has rev 2.
			while (i < image.Length - 2)
			{
				if (image[i].type == EquType.Operand)
				{
					if (image[i].equ == "#")
					{
						throw new Exception(CanvasControl.Lang[0]);
					}
					if (image[i].equ == "$")
					{
						throw new Exception(CanvasControl.Lang[1]);
					}
					// The null derivative lets Finish compute it on first read: 1 for the
					// variable, 0 for anything else.
					finish[finishNum++] = new Finish(new OPZAlg(new EquImage[]
					{
						new EquImage(image[i].equ, image[i].type, image[i].rev)
					}), null, prm);
				}
				else
				{
					DifPostfix(image[i]);
					// A token that folds two entries into one must carry rev 2, and a one-argument
					// function rev 1.
					finishNum -= image[i].rev - 1;
				}
				i++;
			}
			// Once the run is folded, the bottom entry holds the whole expression.
			return finish[0];
		}
        /// <summary>
        /// value[0] is the body, value[1] names the index in its first token, and value[2] and
        /// value[3] give the bounds. Example: start 1, end 3 and sum true give body(1) body(2) +
        /// body(3) +, that is (b1 + b2) + b3.
        /// </summary>
        public EquImage[] SymbolIteration(OPZAlg[] value, bool sum)
        {
            Equ equ = new Equ(); int start, end;
            // Each bound is evaluated, stripped of @ and parsed as a 16-bit integer. A non-integer
            // or a value outside -32768..32767 is reported as Lang[5].
            try { start = Convert.ToInt16(equ.EquDecision(value[2].arr).Replace("@", "")); end = Convert.ToInt16(equ.EquDecision(value[3].arr).Replace("@", "")); }
            catch { throw new Exception(CanvasControl.Lang[5]); }
            // Each of the |end - start| + 1 terms copies the body, and each term after the first
            // adds one operator. The index counts from start towards end, down when end is smaller.
            System.Collections.Generic.List<EquImage> res = new System.Collections.Generic.List<EquImage>();
            int i = 0; int j = start;
            while (i < Math.Abs(end - start) + 1)
            {
                // A body token becomes the current index value only when its equ, type and rev all
                // match the first token of value[1]. A negative value is written as Drob writes it: 0 n -.
                for (int n = 0; n < value[0].arr.Length; n++)
                    if (value[1].arr[0].equ == value[0].arr[n].equ && value[1].arr[0].type == value[0].arr[n].type && value[1].arr[0].rev == value[0].arr[n].rev)
                        res.AddRange(((Drob)j).ToEI());
                    else
                        res.Add(new EquImage(value[0].arr[n].equ, value[0].arr[n].type, value[0].arr[n].rev));
                if (i > 0)
                    res.Add(new EquImage(sum ? "+" : "*", EquType.Operator, 2));
                i++; j += end < start ? -1 : 1;
            }
            return new OPZAlg(res.ToArray()).ToNumEI();
        }
        /// <summary>
        /// Text form after OPZAlg's processing; SymbolSimplify gives the same expression as tokens.
        /// </summary>
        public string Simplify(EquImage[] value)
        {
            return new OPZAlg(value).ToString();
        }
        public EquImage[] SymbolSimplify(EquImage[] value)
        {
            return new OPZAlg(value).ToNumEI();
        }
		public string SymbolDifDecision(EquImage[] value)
		{
			return DifDec(value).dif.ToString();
		}
		public EquImage[] AlgebDifDecision(EquImage[] value)
		{
			return DifDec(value).dif.ToNumEI();
		}
	}
}
