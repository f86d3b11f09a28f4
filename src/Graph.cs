/*
 * Evaluates a postfix token sequence over and over to turn an expression into rows of pixel
 * offsets. GraphicsDecision first makes one checking pass over the tokens and reads the plot area
 * and resolution from near the top of the stack that pass leaves. It then evaluates the tokens
 * before the first marker token once per row, with x stepping from x1 to x2. Both passes share the
 * finish stack and its height finishNum with DecisionPostfix, which reads operands from the top
 * and writes its result back, leaving the caller to lower finishNum by rev - 1. The result joins
 * rows with '|' and the values within a row with '¦'.
 */
using System;

namespace BelreRex
{
    public class Graph
    {
        /// <summary>
        /// Token sequence kept for the per-row pass; the first pass rewrites some operand strings
        /// in place, so the per-row pass sees those rewritten values.
        /// </summary>
        private EquImage[] image;
        //частичные решения
        private GraphType[] finish;
        //место операнда в массиве частичных решений
        private int finishNum;
        /// <summary>
        /// Token index kept as a field; both loops begin with an empty initializer, so it is reset
        /// to 0 before each pass.
        /// </summary>
        private int i;

        /// <summary>
        /// All state is set by GraphicsDecision, so one instance can be reused for several calls.
        /// </summary>
        public Graph()
        {
        }

        /// <summary>
        /// Applies one operator or function to the top of finish without changing finishNum. Binary
        /// results go to finishNum - 2 and unary ones replace finishNum - 1. An operator string
        /// with no branch here leaves the stack untouched. Errors thrown with a leading tab are the
        /// only ones GraphicsDecision reports from its first pass.
        /// </summary>
        private void DecisionPostfix(EquImage value)
        {
            if (value.type == EquType.Operator)
            {
                if (value.equ == "+") finish[finishNum - 2] = finish[finishNum - 2] + finish[finishNum - 1];
                else if (value.equ == "-") finish[finishNum - 2] = finish[finishNum - 2] - finish[finishNum - 1];
                else if (value.equ == "*") finish[finishNum - 2] = finish[finishNum - 2] * finish[finishNum - 1];
                else if (value.equ == "/") finish[finishNum - 2] = finish[finishNum - 2] / finish[finishNum - 1];
                else if (value.equ == "±")
                {
                    // The left operand gains every value of the right operand followed by each
                    // value negated; a right operand {3} becomes {3, -3} before the addition.
                    GraphDrob[] tmpdrob = new GraphDrob[finish[finishNum - 1].nums.Length * 2];
                    for (int i = 0; i < finish[finishNum - 1].nums.Length; i++)
                        tmpdrob[i] = finish[finishNum - 1].nums[i];
                    for (int i = finish[finishNum - 1].nums.Length, j = 0; i < finish[finishNum - 1].nums.Length * 2; i++, j++)
                        tmpdrob[i] = -finish[finishNum - 1].nums[j];
                    finish[finishNum - 2] = finish[finishNum - 2] + new GraphType(tmpdrob);
                }
                else if (value.equ == "%")
                {
                    // Same as "±" but with the negated values first, so {3} becomes {-3, 3}.
                    GraphDrob[] tmpdrob = new GraphDrob[finish[finishNum - 1].nums.Length * 2];
                    for (int i = 0; i < finish[finishNum - 1].nums.Length; i++)
                        tmpdrob[i] = -finish[finishNum - 1].nums[i];
                    for (int i = finish[finishNum - 1].nums.Length, j = 0; i < finish[finishNum - 1].nums.Length * 2; i++, j++)
                        tmpdrob[i] = finish[finishNum - 1].nums[j];
                    finish[finishNum - 2] = finish[finishNum - 2] + new GraphType(tmpdrob);
                }
                else if (value.equ == "^") finish[finishNum - 2] = finish[finishNum - 2] ^ finish[finishNum - 1];
                else if (value.equ == "$") throw new Exception('\t' + CanvasControl.Lang[1]);
            }
            else if (value.type == EquType.Function)
            {
                // A function is chosen only when both its name and its operand count match; a
                // right name with the wrong rev falls through to the final throw.
                if (value.equ == CanvasControl.Type[3] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Ln();
                else if (value.equ == CanvasControl.Type[4] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].SinH();
                else if (value.equ == CanvasControl.Type[5] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].CosH();
                else if (value.equ == CanvasControl.Type[6] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].TanH();
                else if (value.equ == CanvasControl.Type[14] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Sign();
                else if (value.equ == CanvasControl.Type[15] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].ASin();
                else if (value.equ == CanvasControl.Type[16] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].ACos();
                else if (value.equ == CanvasControl.Type[17] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].ATan();
                else if (value.equ == CanvasControl.Type[18] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].ACot();
                else if (value.equ == CanvasControl.Type[19] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Sin();
                else if (value.equ == CanvasControl.Type[20] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Cos();
                else if (value.equ == CanvasControl.Type[21] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Tan();
                else if (value.equ == CanvasControl.Type[22] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Cot();
                else if (value.equ == CanvasControl.Type[23] && value.rev == 1)
                    finish[finishNum - 1] = (GraphType)1 / finish[finishNum - 1].Cos();
                else if (value.equ == CanvasControl.Type[24] && value.rev == 1)
                    finish[finishNum - 1] = (GraphType)1 / finish[finishNum - 1].Sin();
                else if (value.equ == CanvasControl.Type[25] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Lg();
                else if (value.equ == CanvasControl.Type[26] && value.rev == 2)
                    finish[finishNum - 2] = finish[finishNum - 2].Log(finish[finishNum - 1]);
                else if (value.equ == CanvasControl.Type[28] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1] ^ new GraphType(new GraphDrob[] { new GraphDrob(1d, 2d) });
                else if (value.equ == CanvasControl.Type[29] && value.rev == 2)
                    finish[finishNum - 2] = finish[finishNum - 2] ^ (GraphType)1 / finish[finishNum - 1];
                else if (value.equ == CanvasControl.Type[31] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Abs();
                else if (value.equ == CanvasControl.Type[36] && value.rev == 1)
                    finish[finishNum - 1] = finish[finishNum - 1].Arg();
                else if (value.equ == CanvasControl.Type[41]
                    && value.rev >= 3
                    && value.rev == (int)finish[finishNum - 2].nums[0].ToDouble() + 2)
                {
                    // Runs only when the product of the first numerators of the two top slots
                    // differs from 1; otherwise nothing is merged and the stack is left as it was.
                    if (finish[finishNum - 1].nums[0].numerator * finish[finishNum - 2].nums[0].numerator != 1)
                    {
                        // k is the number of values to merge, held at finishNum - 2; the values
                        // themselves sit from finishNum - (k + 2) up to finishNum - 3.
                        int k = (int)finish[finishNum - 2].nums[0].ToDouble();
                        int l = 0;
                        int m = 0;
                        // First count every value across the k slots so the merged array can be
                        // sized.
                        for (int i = 0; i < k; i++)
                        {
                            for (int j = 0; j < finish[i + finishNum - (k + 2)].nums.Length; j++)
                                l++;
                        }
                        // The slot just above the top serves as scratch space for the merged
                        // value.
                        finish[finishNum] = new GraphType(new GraphDrob[l]);
                        for (int i = 0; i < k; i++)
                        {
                            for (int j = 0; j < finish[i + finishNum - (k + 2)].nums.Length; j++)
                                finish[finishNum].nums[m++] = finish[i + finishNum - (k + 2)].nums[j];
                        }
                        // The merged value replaces the lowest of the k slots. With k = 2 and
                        // finishNum = 6, slots 2 and 3 merge into slot 2, and the caller's
                        // finishNum -= 3 leaves it on top.
                        finish[finishNum - (k + 2)] = finish[finishNum];
                    }
                }
                else throw new Exception('\t' + value.equ + CanvasControl.Lang[42]);
            }
        }

        /// <summary>
        /// Throws with a message for invalid operands and for tab-marked errors; the rows
        /// themselves are built as strings.
        /// </summary>
        public string GraphicsDecision(EquImage[] value)
        {
            image = value;
            // Each token adds at most one slot, so one slot per token is enough for the stack.
            finish = new GraphType[image.Length];
            string r = "";
            finishNum = 0;
            i = 0;
            // The loop stops one short of the end, so the last token is never read.
            for (; i < image.Length - 1; i++)
            {
                try
                {
                    // Null tokens and tokens with '|' or '¦' at positions 1 to 3 act as markers:
                    // each takes a slot but pushes nothing, and this pass carries on past them.
                    if (image[i] == null || (image[i].equ.Length > 1 && (image[i].equ[1] == '|' || image[i].equ[1] == '¦')) || (image[i].equ.Length > 2 && (image[i].equ[2] == '|' || image[i].equ[2] == '¦')) || (image[i].equ.Length > 3 && (image[i].equ[3] == '|' || image[i].equ[3] == '¦')))
                    {
                        finishNum++;
                        continue;
                    }

                    if (image[i].type == EquType.Operand)
                    {
                        // These rewrites change image itself, so the per-row pass later sees plain
                        // numbers instead of "@", "e" or "pi".
                        if (image[i].equ == "@") image[i].equ = "0";
                        if (image[i].equ == "e") image[i].equ = Math.E.ToString();
                        else if (image[i].equ == "pi") image[i].equ = Math.PI.ToString();
                        // x is checked here as the value 1; only the per-row pass gives it real
                        // values.
                        if (IsNumber.Check(image[i].equ) == false && image[i].equ != "x")
                        {
                            if (image[i].equ == "#")
                                throw new Exception(CanvasControl.Lang[0]);
                            else throw new Exception(image[i].equ + CanvasControl.Lang[2]);
                        }
                        else finish[finishNum++] = new GraphType(new GraphDrob[] { new GraphDrob(image[i].equ == "x" ? "1" : image[i].equ, "1") });
                    }
                    else
                    {
                        try
                        {
                            DecisionPostfix(image[i]);
                        }
                        catch (Exception e)
                        {
                            // Only tab-marked messages escape. Other failures inside
                            // DecisionPostfix are ignored, and finishNum is adjusted for that
                            // token all the same.
                            if (e.Message.StartsWith("\t"))
                                throw new Exception(e.Message.TrimStart('\t'));
                        }
                        // A binary operator with rev 2 lowers the height by one, and a unary
                        // function with rev 1 leaves it unchanged.
                        finishNum -= image[i].rev - 1;
                    }
                }
                catch (Exception e)
                {
                    // Only the message is passed on; the original exception type is not kept.
                    throw new Exception(e.Message);
                }
            }

            //точность графика
            int width = System.Convert.ToInt16(finish[finishNum - 3].ToString());
            // Settings are read downward from the final top: width at -3, height at -4, then y2,
            // y1, x2 and x1 at -5 to -8. ToInt16 throws for values above 32767.
            int height = System.Convert.ToInt16(finish[finishNum - 4].ToString());
            //область
            double x1 = System.Convert.ToDouble(finish[finishNum - 8].ToString());
            double x2 = System.Convert.ToDouble(finish[finishNum - 7].ToString());
            double y1 = System.Convert.ToDouble(finish[finishNum - 6].ToString());
            double y2 = System.Convert.ToDouble(finish[finishNum - 5].ToString());
            //значения
            double startx = x1;
            // keysx is the x step between rows and keysy the y value per pixel. x1 = -10, x2 = 10
            // and height = 400 give keysx = 0.05.
            double keysx = (x2 - x1) / height;
            // With y1 = -10, y2 = 10 and width = 400, keysy is 0.05.
            double keysy = (y2 - y1) / width;

            // A single "0" means that if the first row fails, it gives one NaN.
            string[] ans = new string[1];
            ans[0] = "0";
            // step runs from 0 to height inclusive, so height + 1 rows are produced, the last at x2.
            for (int step = 0; step <= height; step++)
            {
                try
                {
                    // Each row restarts the stack from the bottom, using the rewritten tokens.
                    finishNum = 0;
                    i = 0;
                    for (; i < image.Length - 1; i++)
                    {
                        // Here the first marker ends evaluation, so only the expression before it
                        // is plotted.
                        if (image[i] == null || (image[i].equ.Length > 1 && (image[i].equ[1] == '|' || image[i].equ[1] == '¦')) || (image[i].equ.Length > 2 && (image[i].equ[2] == '|' || image[i].equ[2] == '¦')) || (image[i].equ.Length > 3 && (image[i].equ[3] == '|' || image[i].equ[3] == '¦'))) break;

                        // Each x becomes the current row's startx.
                        if (image[i].type == EquType.Operand)
                            finish[finishNum++] = new GraphType(new GraphDrob[] { new GraphDrob(image[i].equ == "x" ? startx.ToString() : image[i].equ, "1") });
                        else
                        {
                            DecisionPostfix(image[i]);
                            finishNum -= image[i].rev - 1;
                        }

                    }
                    // The answer is the bottom slot; a value holding several results, for example
                    // from "±", splits into one entry per curve.
                    ans = finish[0].ToString().Split('¦');
                }
                catch
                {
                    // A failed row keeps the previous row's entry count and fills every entry with
                    // NaN.
                    ans = new string[ans.Length];
                    for (int k = 0; k < ans.Length; k++) ans[k] = "NaN";
                }

                // x advances after evaluation, so row 0 is at x1 and row height is at x2.
                startx += keysx;
                for (int j = 0; j < ans.Length; j++)
                {
                    if (double.IsNaN(System.Convert.ToDouble(ans[j])))
                        r += "NaN¦";
                    else
                    {
                        // Gives the offset from the top: with y1 = -10, keysy = 0.05 and width =
                        // 400, the value 0 gives 400 - 200 = 200 and the value 10 gives 0.
                        double ss = width - (System.Convert.ToDouble(ans[j]) - y1) / keysy;
                        // Clamping keeps out-of-range and infinite values on the edge rows.
                        if (ss < 0) ss = 0;
                        else if (ss > width) ss = width;

                        try
                        {
                            // If y1 equals y2, keysy is 0 and 0/0 makes ss NaN, which skips both
                            // clamps; ToInt32 then throws and the value becomes "NaN".
                            r += System.Convert.ToInt32(ss).ToString() + '¦';
                        }
                        catch
                        {
                            r += "NaN¦";
                        }
                    }
                }
                // The trailing '¦' is dropped before the row separator is added.
                r = r.TrimEnd('¦');
                r += "|";
            }

            // The last row separator is trimmed and ";1}" is appended to the whole result.
            return r.TrimEnd('|') + ";1}";
        }
    }
}
