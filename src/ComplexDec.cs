/*
 * Evaluates an equation given as a postfix sequence of EquImage tokens over complex numbers and
 * returns the result as EquImage tokens. EquDecision walks the tokens once: each operand is
 * normalised, validated with IsNumber.Check and pushed onto the finish stack, and each other token
 * goes to DecisionPostfix. DecisionPostfix works on the top of that shared stack, with finishNum
 * as its height. The fields image, finish, finishNum and i are reset on every EquDecision call, so
 * one instance must not evaluate two equations at once.
 */
using System;
namespace BelreRex
{
    public class ComplexDec
    {
        private EquImage[] image; // Уравнение
        /// <summary>
        /// Stack slots 0..finishNum-1 are live, and the top is finish[finishNum - 1].
        /// </summary>
        private Complex[] finish; // Стэк для вычислений
        private int finishNum;
        private int i; // Счётчик цикла for
        public ComplexDec() {
        }
		/// <summary>
		/// Applies one operator token to the stack. Binary operators combine the two top values
		/// into the lower slot and drop the height by one, e.g. stack [2, 3] with "+" becomes [5].
		/// Unary functions replace the top in place and leave the height unchanged. No stack-depth
		/// check is made here, so a token with too few operands surfaces as an array index
		/// exception.
		/// </summary>
		private void DecisionPostfix(string image)
		{
			if (image == "+")
			{
                finish[finishNum - 2] = finish[finishNum - 2] + finish[finishNum - 1];
                finishNum--;
			}
			else if (image == "-")
			{
                finish[finishNum - 2] = finish[finishNum - 2] - finish[finishNum - 1];
                finishNum--;
			}
			else if (image == "*")
			{
                finish[finishNum - 2] = finish[finishNum - 2] * finish[finishNum - 1];
                finishNum--;
			}
			else if (image == "/")
			{
                finish[finishNum - 2] = finish[finishNum - 2] / finish[finishNum - 1];
                finishNum--;
			}

			else if (image == CanvasControl.Type[3])	finish[finishNum - 1] = finish[finishNum - 1].Ln();
			else if (image == CanvasControl.Type[4])	finish[finishNum - 1] = finish[finishNum - 1].SinH();
			else if (image == CanvasControl.Type[5])	finish[finishNum - 1] = finish[finishNum - 1].CosH();
			else if (image == CanvasControl.Type[6])	finish[finishNum - 1] = finish[finishNum - 1].TanH();
			else if (image == CanvasControl.Type[7])	finish[finishNum - 1] = finish[finishNum - 1].CotH();
			else if (image == CanvasControl.Type[8])	finish[finishNum - 1] = new Complex(1) / finish[finishNum - 1].CosH();
			else if (image == CanvasControl.Type[9])	finish[finishNum - 1] = new Complex(1) / finish[finishNum - 1].SinH();
			else if (image == CanvasControl.Type[10])	finish[finishNum - 1] = finish[finishNum - 1].ASinH();
			else if (image == CanvasControl.Type[11])	finish[finishNum - 1] = finish[finishNum - 1].ACosH();
			else if (image == CanvasControl.Type[12])	finish[finishNum - 1] = finish[finishNum - 1].ATanH();
			else if (image == CanvasControl.Type[13])	finish[finishNum - 1] = finish[finishNum - 1].ACotH();
			else if (image == CanvasControl.Type[14])	finish[finishNum - 1] = finish[finishNum - 1].Sign();
			else if (image == CanvasControl.Type[15])	finish[finishNum - 1] = finish[finishNum - 1].ASin();
			else if (image == CanvasControl.Type[16])	finish[finishNum - 1] = finish[finishNum - 1].ACos();
			else if (image == CanvasControl.Type[17])	finish[finishNum - 1] = finish[finishNum - 1].ATan();
			else if (image == CanvasControl.Type[18])	finish[finishNum - 1] = finish[finishNum - 1].ACot();
			else if (image == CanvasControl.Type[19])	finish[finishNum - 1] = finish[finishNum - 1].Sin();
			else if (image == CanvasControl.Type[20])	finish[finishNum - 1] = finish[finishNum - 1].Cos();
			else if (image == CanvasControl.Type[21])	finish[finishNum - 1] = finish[finishNum - 1].Tan();
			else if (image == CanvasControl.Type[22])	finish[finishNum - 1] = finish[finishNum - 1].Cot();
			else if (image == CanvasControl.Type[23])	finish[finishNum - 1] = new Complex(1) / finish[finishNum - 1].Cos();
			else if (image == CanvasControl.Type[24])	finish[finishNum - 1] = new Complex(1) / finish[finishNum - 1].Sin();
			else if (image == CanvasControl.Type[25])	finish[finishNum - 1] = finish[finishNum - 1].Log(new Complex(10));
			else if (image == CanvasControl.Type[26])
			{
				// The value under the top is the Log receiver and the top is its argument, so the
				// order of the operands in the postfix input matters.
				finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
                finishNum--;
			}
			else if (image == CanvasControl.Type[27])
			{
				// Multiplies the two top values and divides by 100, e.g. 200 and 5 give 10.
				finish[finishNum - 2] = finish[finishNum - 2] * finish[finishNum - 1] / new Complex(100);
                finishNum--;
			}
			else if (image == CanvasControl.Type[34])	finish[finishNum - 1] = new Complex(1) / finish[finishNum - 1];

			else if (image == "$")	throw new System.Exception(CanvasControl.Lang[1]);
			else	throw new System.Exception(image + CanvasControl.Lang[42]);
		}
		
		/// <summary>
		/// The tokens are changed in place, so the caller's array sees the rewritten operands
		/// afterwards.
		/// </summary>
		public EquImage[] EquDecision(EquImage[] value)
		{
			image = value;

			// Each token pushes at most one value, so a stack as long as the token list cannot
			// overflow.
			finish = new Complex[image.Length];

			finishNum = 0;
			i = 0;
			
			for (i = 0; i < image.Length; i++)
			{
				if (image[i].type == EquType.Operand)
				{
					if (image[i].equ == "@")	image[i].equ = "0";
					// This is a separate if from the "@" check, but "0" matches neither constant,
					// so the two rewrites never stack up.
					if (image[i].equ == "e")	image[i].equ = Math.E.ToString();
					else if (image[i].equ == "pi")	image[i].equ = Math.PI.ToString();
					// Any character other than a digit, the separator or 'i' rejects the operand;
					// "#" and "$" get their own messages before the generic one.
					if (IsNumber.Check(image[i].equ) == false) {
						if (image[i].equ == "#")	throw new System.Exception(CanvasControl.Lang[0]);
						else if (image[i].equ == "$")	throw new System.Exception(CanvasControl.Lang[1]);
						else throw new System.Exception(image[i].equ + CanvasControl.Lang[2]);
					}
					// The lone token "i" becomes 0+1i; any other operand is parsed as a real part
					// with zero imaginary part.
					finish[finishNum++] = ((image[i].equ == "i")? new Complex("0", "1"): new Complex(image[i].equ, "0"));
				}
				else DecisionPostfix(image[i].equ);
			}
			// After a well-formed postfix run, the single remaining value sits in slot 0.
			return finish[0].ToEI();
		}
    }
}
