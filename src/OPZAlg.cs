/*
 * Builds arithmetic expressions as postfix token arrays, simplifies them and prints them as infix
 * text. The overloaded operators, the implicit conversions and the function helpers append the
 * operand tokens and then one operator or function token whose rev is the number of operands it
 * takes, so expressions nest by concatenation. ToSymEI copies the tokens and runs OldSimplify,
 * Simplify and OldSimplify again. OldSimplify applies per-operator identities and folds numbers
 * through ComplexDec, while Simplify splits products and quotients into factor lists with
 * Localize, cancels and combines factors, and rebuilds them. ToString then walks the simplified
 * tokens on the finish stack, where FinFin joins the top entries into text; ToSymEI or ToNumEI
 * must reset that stack before FinFin runs. EquArr wraps one token run and compares runs by token
 * text.
 */
using System;
using System.Collections.Generic;

namespace BelreRex
{
    /// <summary>
    /// Holds one expression as a postfix token array; operators and function helpers return new
    /// instances built from new arrays.
    /// </summary>
    public class OPZAlg
    {
        #region Свойства
        /// <summary>
        /// Tokens in postfix order. The array and its token objects can be shared, because the copy
        /// constructor and the operators reuse references, so code that edits tokens in place must
        /// work on a copy, as ToNumEI and ToSymEI do.
        /// </summary>
        public EquImage[] arr;

        #endregion Свойства

        #region Конструкторы
        public OPZAlg(EquImage[] arr)
        {
            this.arr = arr;
        }
        /// <summary>
        /// Shares value's array instead of copying it, so both instances see the same tokens.
        /// </summary>
        public OPZAlg(OPZAlg value)
        {
            arr = value.arr;
        }
        #region Неявные преобразования
        /// <summary>
        /// Makes a one-token expression from the integer's text, e.g. 5 becomes the operand "5".
        /// </summary>
        public static implicit operator OPZAlg(int value)
        {
            EquImage[] val = new EquImage[1];
            val[0] = new EquImage(value.ToString(), EquType.Operand, 0);
            return new OPZAlg(val);
        }
        /// <summary>
        /// Wraps the string unchanged as a single operand token.
        /// </summary>
        public static implicit operator OPZAlg(string value)
        {
            EquImage[] val = new EquImage[1];
            val[0] = new EquImage(value, EquType.Operand, 0);
            return new OPZAlg(val);
        }
        #endregion Неявные преобразования
        #endregion Конструкторы

        #region Операторы
        /// <summary>
        /// Concatenates both operands' tokens and appends a binary "+" with rev 2; e.g. [a] + [b,
        /// c, *] gives [a, b, c, *, +], with c1.Length + c2.Length + 1 tokens.
        /// </summary>
        public static OPZAlg operator +(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] result = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int j = 0;
            for (int i = 0; i < c1.arr.Length; ++i, ++j)
                result[j] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; ++i, ++j)
                result[j] = c2.arr[i];
            // j now equals c1.arr.Length + c2.arr.Length, the one slot left.
            result[j] = new EquImage("+", EquType.Operator, 2);
            return new OPZAlg(result);
        }
        /// <summary>
        /// Same layout as +, left operand first, so [a, b, -] means a minus b.
        /// </summary>
        public static OPZAlg operator -(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] result = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int j = 0;
            for (int i = 0; i < c1.arr.Length; ++i, ++j)
                result[j] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; ++i, ++j)
                result[j] = c2.arr[i];
            result[j] = new EquImage("-", EquType.Operator, 2);
            return new OPZAlg(result);
        }
        /// <summary>
        /// Unary minus is built as 0 - c1, so negating [x] gives [0, x, -]; OldSimplify's 0-a case
        /// later meets this form.
        /// </summary>
        public static OPZAlg operator -(OPZAlg c1)
        {
            EquImage[] temp = new EquImage[1];
            temp[0] = new EquImage("0", EquType.Operand, 0);
            return new OPZAlg(temp) - c1;
        }
        /// <summary>
        /// Same concatenation as + with "*" as the last token.
        /// </summary>
        public static OPZAlg operator *(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] result = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int j = 0;
            for (int i = 0; i < c1.arr.Length; ++i, ++j)
                result[j] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; ++i, ++j)
                result[j] = c2.arr[i];
            result[j] = new EquImage("*", EquType.Operator, 2);
            return new OPZAlg(result);
        }
        /// <summary>
        /// Same concatenation with "/"; c1 becomes the numerator and c2 the denominator that
        /// Localize later returns as the second part.
        /// </summary>
        public static OPZAlg operator /(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] result = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int j = 0;
            for (int i = 0; i < c1.arr.Length; ++i, ++j)
                result[j] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; ++i, ++j)
                result[j] = c2.arr[i];
            result[j] = new EquImage("/", EquType.Operator, 2);
            return new OPZAlg(result);
        }
        /// <summary>
        /// Same concatenation with "^"; the base comes first and the exponent second.
        /// </summary>
        public static OPZAlg operator ^(OPZAlg c1, OPZAlg c2)
        {
            EquImage[] result = new EquImage[c1.arr.Length + c2.arr.Length + 1];
            int j = 0;
            for (int i = 0; i < c1.arr.Length; ++i, ++j)
                result[j] = c1.arr[i];
            for (int i = 0; i < c2.arr.Length; ++i, ++j)
                result[j] = c2.arr[i];
            result[j] = new EquImage("^", EquType.Operator, 2);
            return new OPZAlg(result);
        }
        #endregion Операторы

        #region Функции
        /// <summary>
        /// Appends this expression, then c1, then a two-operand function token whose text is
        /// CanvasControl.Type at index 26; this expression is the first argument.
        /// </summary>
        public OPZAlg Log(OPZAlg c1)
        {
            EquImage[] result = new EquImage[arr.Length + c1.arr.Length + 1];
            int i = 0;
            for (i = 0; i < arr.Length; ++i)
                result[i] = arr[i];
            for (int j = 0; j < c1.arr.Length; ++j, ++i)
                result[i] = c1.arr[j];
            result[i] = new EquImage(CanvasControl.Type[26], EquType.Function, 2);
            return new OPZAlg(result);
        }
        /// <summary>
        /// Same layout as Log, with the function text taken from CanvasControl.Type at index 29.
        /// </summary>
        public OPZAlg Sqrt(OPZAlg c1)
        {
            EquImage[] result = new EquImage[arr.Length + c1.arr.Length + 1];
            int i = 0;
            for (i = 0; i < arr.Length; ++i)
                result[i] = arr[i];
            for (int j = 0; j < c1.arr.Length; ++j, ++i)
                result[i] = c1.arr[j];
            result[i] = new EquImage(CanvasControl.Type[29], EquType.Function, 2);
            return new OPZAlg(result);
        }
        /// <summary>
        /// Appends a one-operand function token named by str; e.g. [x].Function("f") gives [x, f],
        /// which FinFin prints as f{x}.
        /// </summary>
        public OPZAlg Function(string str)
        {
            EquImage[] result = new EquImage[arr.Length + 1];
            int i = 0;
            for (i = 0; i < arr.Length; ++i)
                result[i] = arr[i];
            result[i] = new EquImage(str, EquType.Function, 1);
            return new OPZAlg(result);
        }
        #endregion Функции
        
        #region Дополнительные методы
        /// <summary>
        /// Splits the binary expression whose operator is at index local into its two operand runs.
        /// Walking left from local - 1, a counter starting at 1 gains rev - 1 per token: an operand
        /// lowers it by 1, a binary token raises it by 1, so it hits 0 just when one whole
        /// subexpression has been passed. The first zero gives end, the right operand's length; the
        /// second gives start, the length of both operands.
        /// </summary>
        protected EquFinImage Localize(EquImage[] value, int local)
        {
            int start = 1;
            int end = 1;
            bool start_find = false;
            bool end_find = false;
            int i;
            for (i = local - 1; i >= 0; --i)
                if (!end_find)
                {
                    // Worked case [a, b, +] with local 2: at b end becomes 0, so end = 1; at a
                    // start becomes 0, so start = 2, giving the left run [a] and the right run
                    // [b].
                    end += value[i].rev - 1;
                    if (end == 0)
                    {
                        end_find = true;
                        end = local - i;
                    }
                }
                else if (!start_find)
                {
                    start += value[i].rev - 1;
                    if (start == 0)
                    {
                        start_find = true;
                        start = local - i;
                        // Stops once both operands are found; tokens further left are not read.
                        break;
                    }
                }
            EquImage[] result1 = new EquImage[end];
            EquImage[] result2 = new EquImage[start - end];
            // Happens when local has too few tokens to its left for two operands, e.g. a single
            // token with local 0: the whole value is returned as the first part with an empty
            // second part.
            if (local - end < 0 || local - start < 0)
                return new EquFinImage(new EquArr(value), new EquArr(new EquImage[0]));
            // Builds new token objects, so later edits to the parts cannot change value's tokens.
            for (i = 0; i < result1.Length; ++i)
                result1[i] = new EquImage(value[local - end + i].equ, value[local - end + i].type, value[local - end + i].rev);
            for (i = 0; i < result2.Length; ++i)
                result2[i] = new EquImage(value[local - start + i].equ, value[local - start + i].type, value[local - start + i].rev);
            // The first part is the left operand and the second the right; for "/" these are the
            // numerator and the denominator.
            return new EquFinImage(new EquArr(result2), new EquArr(result1));
        }
        /// <summary>
        /// Scans the postfix tokens from the end and rewrites each operator whose operands match an
        /// identity (adding or subtracting 0, multiplying by 0 or 1, dividing by 1, raising to 0 or
        /// 1, a-a, a/a) or are two numbers that ComplexDec folds. Removed tokens are set to null
        /// and length counts the survivors; when the two differ, the array is compacted and the
        /// scan restarts at the end. A numeric fold splices a new array and also restarts.
        /// </summary>
        public EquImage[] OldSimplify(EquImage[] value)
        {
            EquImage[] result;
            int j;
            int length = value.Length;
            // Set to false only for the iteration after a splice, which already built a compact
            // array with length matching it, so compaction is skipped once.
            bool normal = true;
            for (int local = length - 1; local >= 0; --local)
            {
                if (normal)
                    if (length != value.Length)
                    {
                        result = new EquImage[length];
                        int i;
                        for (j = 0, i = 0; j < length; ++i)
                            if (value[i] != null)
                                result[j++] = value[i];
                        value = result;
                        local = length - 1;
                    }
                normal = true;
                int end = 1;
                int start = 1;
                // Needs at least two tokens before a non-operand token at local; operand tokens
                // are never rewritten here.
                if (local - 2 >= 0 && value[local].type != EquType.Operand)
                {
                    bool start_find = false;
                    bool end_find = false;
                    // Same counting as Localize but with the names swapped: start becomes the
                    // right operand's length and end the length of both, so end - start is the
                    // left operand's length. start == 1 means value[local - 1] is a lone right
                    // operand, and end - start == 1 means value[local - end] is a lone left
                    // operand.
                    for (j = local - 1; j >= 0; --j)
                        if (!end_find)
                        {
                            start += value[j].rev - 1;
                            if (start == 0)
                            {
                                end_find = true;
                                start = local - j;
                            }
                        }
                        else if (!start_find)
                        {
                            end += value[j].rev - 1;
                            if (end == 0)
                            {
                                start_find = true;
                                end = local - j;
                                break;
                            }
                        }
                    if (value[local].equ == "+")
                    {
                        // Both operands are single tokens, sitting at local - 2 and local - 1.
                        if (start == 1 && end - start == 1)
                        {
                            if (value[local - 1].equ == "0" && value[local - 2].equ == "0")
                                //0+0
                            {
                                // 0+0 keeps the left "0" and drops the right "0" and the "+".
                                value[local - 2].equ = "0";
                                value[local - 1] = null;
                                value[local] = null;
                                length -= 2;
                                continue;
                            }
                            else if (IsNumber.Check(value[local - 1].equ) && IsNumber.Check(value[local - 2].equ))
                            {
                                ComplexDec dec = new ComplexDec();
                                // ComplexDec evaluates the three-token sum; getting the same three
                                // tokens back means nothing was folded, and the tokens are left as
                                // they are.
                                EquImage[] temp = dec.EquDecision(new EquImage[3] { value[local - 2], value[local - 1], value[local] });
                                if (temp.Length != 3 || !(value[local - 2].equ == temp[0].equ) || !(value[local - 1].equ == temp[1].equ) || !(value[local].equ == temp[2].equ))
                                {
                                    // Splices the result in place of the three tokens: tokens
                                    // before local - 2, then temp, then tokens after local; e.g.
                                    // [x, 2, 3, +, *] with a one-token result r becomes [x, r, *].
                                    EquImage[] temp2 = new EquImage[value.Length + temp.Length - 3];
                                    j = 0;
                                    for (int i = 0; i < local - 2; ++i)
                                        temp2[j++] = value[i];
                                    for (int i = 0; i < temp.Length; ++i)
                                        temp2[j++] = temp[i];
                                    for (int i = local + 1; i < value.Length; ++i)
                                        temp2[j++] = value[i];
                                    value = temp2;
                                    length -= 3 - temp.Length;
                                    // Restarts the scan; the loop's decrement turns this into the
                                    // new last index.
                                    local = value.Length;
                                    normal = false;
                                }
                                // Skips the a+0 and 0+a checks below, whether or not the fold
                                // changed anything.
                                continue;
                            }
                        }
                        // a+0 nulls the right "0" and the operator; the left operand's tokens stay
                        // in place.
                        if (start == 1 && value[local - 1].equ == "0")
                            //6+0
                        {
                            value[local - 1] = null;
                            value[local] = null;
                            length -= 2;
                        }
                        else if (end - start == 1 && value[local - end].equ == "0")
                            //0+a
                        {
                            // 0+a nulls the left "0" and the operator, keeping the right operand;
                            // e.g. [0, x, y, *, +] compacts to [x, y, *].
                            value[local - end] = null;
                            value[local] = null;
                            length -= 2;
                        }
                    }
                    else if (value[local].equ == "-")
                    {
                        // Cases are tried in order: 0-0 and a-0 first, then 0-a, which keeps every
                        // token and only rewrites the leading "0" to "@". Because 0-a comes before
                        // the numeric fold, "0"-"5" takes that path and is not folded.
                        if (start == 1 && end - start == 1 && value[local - 1].equ == "0" && value[local - 2].equ == "0")
                            //0-0
                        {
                            value[local - 2].equ = "0";
                            value[local - 1] = null;
                            value[local] = null;
                            length -= 2;
                        }
                        else if (start == 1 && value[local - 1].equ == "0")
                            //6-0
                        {
                            value[local - 1] = null;
                            value[local] = null;
                            length -= 2;
                        }
                        else if (end - start == 1 && value[local - end].equ == "0")
                            //0-a
                            value[local - end].equ = "@";
                        else if (start == 1 && end - start == 1 && IsNumber.Check(value[local - 1].equ) && IsNumber.Check(value[local - 2].equ))
                        {
                            ComplexDec dec = new ComplexDec();
                            EquImage[] temp = dec.EquDecision(new EquImage[3] { value[local - 2], value[local - 1], value[local] });
                            if (temp.Length != 3 || !(value[local - 2].equ == temp[0].equ) || !(value[local - 1].equ == temp[1].equ) || !(value[local].equ == temp[2].equ))
                            {
                                EquImage[] temp2 = new EquImage[value.Length + temp.Length - 3];
                                j = 0;
                                for (int i = 0; i < local - 2; ++i)
                                    temp2[j++] = value[i];
                                for (int i = 0; i < temp.Length; ++i)
                                    temp2[j++] = temp[i];
                                for (int i = local + 1; i < value.Length; ++i)
                                    temp2[j++] = value[i];
                                value = temp2;
                                local = value.Length;
                                length -= 3 - temp.Length;
                                normal = false;
                            }
                        }
                        else if (start == end - start)
                            //aaa-aaa
                        {
                            // Both operands have the same length; the left run is compared with
                            // the right run token text by token text. If all match, every operand
                            // token is nulled and the operator slot becomes "0", e.g. [x, y, +, x,
                            // y, +, -] becomes [0].
                            bool nothing = false;
                            int i;
                            for (i = local - end; i < local - start; ++i)
                                if (value[i].equ != value[i + start].equ)
                                {
                                    nothing = true;
                                    break;
                                }
                            if (nothing)
                            {
                                // A mismatch leaves this subtraction alone and moves on to the
                                // next index.
                                continue;
                            }
                            // minus ends equal to end, the number of operand tokens nulled; the
                            // loop stops at i == local, and that operator slot is reused for the
                            // result.
                            int minus;
                            for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                value[i] = null;
                            value[i] = new EquImage("0", EquType.Operand, 0);
                            length -= minus;
                        }
                    }
                    else if (value[local].equ == "*")
                    {
                        // a*0 and a*1 look at a lone right operand; a*0 nulls the whole span local
                        // - end .. local - 1 and turns the operator slot into "0".
                        if (start == 1)
                        {
                            if (value[local - start].equ == "0")
                            //a*0
                            {
                                int i;
                                int minus;
                                for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                    value[i] = null;
                                value[i] = new EquImage("0", EquType.Operand, 0);
                                length -= minus;
                                continue;
                            }
                            else if (value[local - start].equ == "1")
                            //a*1
                            {
                                // a*1 drops the "1" and the "*", keeping the left operand.
                                value[local - 1] = null;
                                value[local] = null;
                                length -= 2;
                                continue;
                            }
                        }
                        // 0*a and 1*a mirror the cases above for a lone left operand at local -
                        // end.
                        if (end - start == 1)
                        {
                            if (value[local - end].equ == "0")
                            //0*a
                            {
                                int i;
                                int minus;
                                for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                    value[i] = null;
                                value[i] = new EquImage("0", EquType.Operand, 0);
                                length -= minus;
                                continue;
                            }
                            else if (value[local - end].equ == "1")
                            //1*a
                            {
                                value[local - end] = null;
                                value[local] = null;
                                length -= 2;
                                continue;
                            }
                        }
                        // With two single numeric operands this is reached only when neither is 0
                        // or 1, since those cases continue above.
                        if (start == 1 && end - start == 1 && IsNumber.Check(value[local - 1].equ) && IsNumber.Check(value[local - 2].equ))
                        {
                            ComplexDec dec = new ComplexDec();
                            EquImage[] temp = dec.EquDecision(new EquImage[3] { value[local - 2], value[local - 1], value[local] });
                            if (temp.Length != 3 || !(value[local - 2].equ == temp[0].equ) || !(value[local - 1].equ == temp[1].equ) || !(value[local].equ == temp[2].equ))
                            {
                                EquImage[] temp2 = new EquImage[value.Length + temp.Length - 3];
                                j = 0;
                                for (int i = 0; i < local - 2; ++i)
                                    temp2[j++] = value[i];
                                for (int i = 0; i < temp.Length; ++i)
                                    temp2[j++] = temp[i];
                                for (int i = local + 1; i < value.Length; ++i)
                                    temp2[j++] = value[i];
                                value = temp2;
                                local = value.Length;
                                length -= 3 - temp.Length;
                                normal = false;
                            }
                        }
                    }
                    else if (value[local].equ == "/")
                    {
                        // Checked first, so 0/0 throws with the text CanvasControl.Lang[57] rather
                        // than becoming "0".
                        if (start == 1 && value[local - start].equ == "0")
                            //?/0
                            throw new Exception(CanvasControl.Lang[57]);
                        else if (start == 1 && value[local - start].equ == "1")
                        //?/1
                        {
                            // Division by "1" drops the divisor and the operator.
                            value[local - 1] = null;
                            value[local] = null;
                            length -= 2;
                        }
                        else if (end - start == 1 && value[local - end].equ == "0")
                        //0/a
                        {
                            // 0/a replaces the whole quotient with the single token "0".
                            int i;
                            int minus;
                            for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                value[i] = null;
                            value[i] = new EquImage("0", EquType.Operand, 0);
                            length -= minus;
                        }
                        else if (start == 1 && end - start == 1 && IsNumber.Check(value[local - 1].equ) && IsNumber.Check(value[local - 2].equ))
                        {
                            ComplexDec dec = new ComplexDec();
                            EquImage[] temp = dec.EquDecision(new EquImage[3] { value[local - 2], value[local - 1], value[local] });
                            if (temp.Length != 3 || !(value[local - 2].equ == temp[0].equ) || !(value[local - 1].equ == temp[1].equ) || !(value[local].equ == temp[2].equ))
                            {
                                EquImage[] temp2 = new EquImage[value.Length + temp.Length - 3];
                                j = 0;
                                for (int i = 0; i < local - 2; ++i)
                                    temp2[j++] = value[i];
                                for (int i = 0; i < temp.Length; ++i)
                                    temp2[j++] = temp[i];
                                for (int i = local + 1; i < value.Length; ++i)
                                    temp2[j++] = value[i];
                                value = temp2;
                                local = value.Length;
                                length -= 3 - temp.Length;
                                normal = false;
                            }
                        }
                        else if (start == end - start)
                            //aaa/aaa
                        {
                            // a/a with identical token text becomes "1", e.g. [x, y, *, x, y, *,
                            // /] becomes [1].
                            bool nothing = false;
                            int i;
                            for (i = local - end; i < local - start; ++i)
                                if (value[i].equ != value[i + start].equ)
                                {
                                    nothing = true;
                                    break;
                                }
                            if (nothing)
                            {
                                continue;
                            }
                            int minus;
                            for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                value[i] = null;
                            value[i] = new EquImage("1", EquType.Operand, 0);
                            length -= minus;
                        }
                    }
                    else if (value[local].equ == "^")
                    {
                        // a^0 gives "1" and is checked before 0^a, so 0^0 also gives "1".
                        if (start == 1)
                        {
                            if (value[local - start].equ == "0")
                            //a^0
                            {
                                int i;
                                int minus;
                                for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                    value[i] = null;
                                value[i] = new EquImage("1", EquType.Operand, 0);
                                length -= minus;
                                continue;
                            }
                            else if (value[local - start].equ == "1")
                            //a^1
                            {
                                // a^1 keeps the base and drops the exponent and operator.
                                value[local - 1] = null;
                                value[local] = null;
                                length -= 2;
                                continue;
                            }
                        }
                        // The else below pairs with the inner if; both cases need a lone base at
                        // local - end: 0^a becomes "0" and 1^a becomes "1".
                        if (end - start == 1)
                            if (value[local - end].equ == "0")
                            //0^a
                            {
                                int i;
                                int minus;
                                for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                    value[i] = null;
                                value[i] = new EquImage("0", EquType.Operand, 0);
                                length -= minus;
                            }
                            else if (value[local - end].equ == "1")
                            //1^a
                            {
                                int i;
                                int minus;
                                for (i = local - end, minus = 0; i < local; ++i, ++minus)
                                    value[i] = null;
                                value[i] = new EquImage("1", EquType.Operand, 0);
                                length -= minus;
                            }
                    }
                }
            }
            // Every rewrite happens at local >= 2, so another iteration follows it and compacts
            // the nulls; the returned array holds none.
            return value;
        }
        /// <summary>
        /// Rewrites each product and quotient, scanning from the end. The operands of the operator
        /// at local are split with Localize; the loops treat loc.fin1 as multiplied factors and
        /// loc.fin2 as divisors. Nested products are split further, nested quotients move their
        /// parts to the other list, numeric factors are combined with ComplexDec and, for "/",
        /// equal factors on both sides cancel. The span is replaced only if something changed, and
        /// the scan then restarts at the end.
        /// </summary>
        public EquImage[] Simplify(EquImage[] value)
        {
            EquImage[] result;
            for (int local = value.Length - 1; local >= 0; --local)
            {
                if (local - 2 >= 0 && value[local].type != EquType.Operand)
                {
                    if (value[local].equ == "*")
                    {
                        #region Умножение числителя на числитель/знаменатель знаменателя
                        bool many = false;
                        EquFinImage loc = new EquFinImage(new EquArr[0], new EquArr[0]);
                        loc.Add(Localize(value, local));
                        // Taken before any splitting; it sizes the span of value ending at local
                        // that the rebuilt tokens replace, so the kept prefix is value[0 .. local
                        // - length].
                        int length = loc.FullLength();
                        int i;
                        int j;
                        // A factor ending in "*" is handed to Replace with its Localize split, and
                        // i is examined again so the new entry at i is split too if needed.
                        for (i = 0; i < loc.fin1.Length; ++i)
                            if (loc.fin1[i].ea[loc.fin1[i].ea.Length - 1].equ == "*")
                            {
                                loc.Replace(i, Localize(loc.fin1[i].ea, loc.fin1[i].ea.Length - 1));
                                --i;
                            }
                        // A factor ending in "/": its numerator takes its place and its
                        // denominator is added to loc.fin2, so the product becomes one fraction;
                        // this counts as a change.
                        for (i = 0; i < loc.fin1.Length; ++i)
                            if (loc.fin1[i].ea[loc.fin1[i].ea.Length - 1].equ == "/")
                            {
                                EquFinImage temp = Localize(loc.fin1[i].ea, loc.fin1[i].ea.Length - 1);
                                loc.Replace(i, temp.fin1, -1);
                                loc.Add(null, temp.fin2);
                                --i;
                                many = true;
                            }
                        // Combines two distinct single-token numeric factors through ComplexDec.
                        for (i = 0; i < loc.fin1.Length; ++i)
                        {
                            for (j = 0; j < loc.fin1.Length; ++j)
                                if (j != i && loc.fin1[i].ea.Length == 1 && loc.fin1[j].ea.Length == 1 && IsNumber.Check(loc.fin1[i].ea[0].equ) && IsNumber.Check(loc.fin1[j].ea[0].equ))
                                {
                                    ComplexDec dec = new ComplexDec();
                                    EquImage[] temp = dec.EquDecision(new EquImage[3] { loc.fin1[i].ea[0], loc.fin1[j].ea[0], new EquImage("*", EquType.Operator, 2) });
                                    // A result that is neither one token nor a plain quotient, such as 4*i, is left alone.
                                    if (temp.Length != 1 && (temp.Length != 3 || temp[2].equ != "/")) continue;
                                    // The product replaces factor i and factor j is removed; i =
                                    // -1 together with the break makes the outer loop resume at 0
                                    // over the changed list.
                                    loc.Replace(i, new EquArr[1] { new EquArr(temp) });
                                    loc.Remove(j);
                                    i = -1;
                                    j = -1;
                                    many = true;
                                    break;
                                }
                        }
                        // Splitting products alone does not count as a change, so a plain nested
                        // product is left as written.
                        if (!many)
                        {
                            continue;
                        }
                        // Rebuilds the factors with "*" and "/" tokens; if every factor was
                        // removed, the span becomes the single token "1".
                        EquImage[] loc_eq = loc.FullLength() > 0 ? loc.ToEI(new EquImage("*", EquType.Operator, 2), new EquImage("/", EquType.Operator, 2)) : new EquImage[1] { new EquImage("1", EquType.Operand, 0) };
                        // The new array is the kept prefix, the rebuilt tokens, then the tokens
                        // after local.
                        result = new EquImage[value.Length - length + loc_eq.Length];
                        j = 0;
                        for (i = 0; i < local - length + 1; ++i)
                            result[j++] = value[i];
                        for (i = 0; i < loc_eq.Length; ++i)
                            result[j++] = loc_eq[i];
                        for (i = local + 1; i < value.Length; ++i)
                            result[j++] = value[i];
                        value = result;
                        // Restarts the scan at the new last index after the loop's decrement.
                        local = value.Length;
                        #endregion Умножение числителя на числитель/знаменатель знаменателя
                    }
                    else if (value[local].equ == "/")
                    {
                        #region Замена знаменателя на знаменатель*знаменатель/(знаменатель*знаменатель) и деление числителя на знаменатели и числителя на знаменатели
                        bool many = false;
                        // For "/", Localize gives the numerator as fin1 and the denominator as
                        // fin2.
                        EquFinImage loc = Localize(value, local);
                        int length = loc.FullLength();
                        int i;
                        int j;
                        // A quotient inside the numerator keeps its numerator there and moves its
                        // denominator to fin2, so (a/b)/c is handled as a over b and c.
                        for (i = 0; i < loc.fin1.Length; ++i)
                            if (loc.fin1[i].ea[loc.fin1[i].ea.Length - 1].equ == "/")
                            {
                                EquFinImage temp = Localize(loc.fin1[i].ea, loc.fin1[i].ea.Length - 1);
                                loc.Replace(i, temp.fin1, -1);
                                loc.Add(null, temp.fin2);
                                --i;
                                many = true;
                            }
                        // A quotient inside the denominator keeps its numerator in fin2 and moves
                        // its denominator to fin1, so a/(b/c) is handled as a and c over b.
                        for (i = 0; i < loc.fin2.Length; ++i)
                            if (loc.fin2[i].ea[loc.fin2[i].ea.Length - 1].equ == "/")
                            {
                                EquFinImage temp = Localize(loc.fin2[i].ea, loc.fin2[i].ea.Length - 1);
                                loc.Replace(-1, null, i, temp.fin1);
                                loc.Add(temp.fin2, null);
                                --i;
                                many = true;
                            }
                        // Products on the numerator side are split into factors as in the "*"
                        // branch; this alone is not a change.
                        for (i = 0; i < loc.fin1.Length; ++i)
                            if (loc.fin1[i].ea[loc.fin1[i].ea.Length - 1].equ == "*")
                            {
                                loc.Replace(i, Localize(loc.fin1[i].ea, loc.fin1[i].ea.Length - 1));
                                --i;
                            }
                        // Same splitting for products on the denominator side.
                        for (i = 0; i < loc.fin2.Length; ++i)
                            if (loc.fin2[i].ea[loc.fin2[i].ea.Length - 1].equ == "*")
                            {
                                loc.Replace(-1, null, i, Localize(loc.fin2[i].ea, loc.fin2[i].ea.Length - 1));
                                --i;
                            }
                        // One numerator factor equal to one denominator factor (token text only,
                        // via EquArr ==) cancels both, and both loops restart; e.g. x*y/y cancels
                        // down to the single factor x.
                        for (i = 0; i < loc.fin1.Length; ++i)
                            for (j = 0; j < loc.fin2.Length; ++j)
                                if (loc.fin1[i] == loc.fin2[j])
                                {
                                    loc.Remove(i, j);
                                    i = -1;
                                    j = -1;
                                    many = true;
                                    break;
                                }
                        // A numeric numerator and a numeric denominator other than "1" are divided
                        // by ComplexDec, and a changed result that is one token or a plain quotient
                        // is split again with Localize; any other result is left alone. If the
                        // result is a single token, Localize returns it as the first part with an
                        // empty second part, so that denominator factor goes away.
                        for (i = 0; i < loc.fin1.Length; ++i)
                            for (j = 0; j < loc.fin2.Length; ++j)
                                if (loc.fin1[i].ea.Length == 1 && loc.fin2[j].ea.Length == 1 && IsNumber.Check(loc.fin1[i].ea[0].equ) && IsNumber.Check(loc.fin2[j].ea[0].equ) && loc.fin2[j].ea[0].equ != "1")
                                {
                                    ComplexDec dec = new ComplexDec();
                                    EquImage[] temp = dec.EquDecision(new EquImage[3] { loc.fin1[i].ea[0], loc.fin2[j].ea[0], new EquImage("/", EquType.Operator, 2) });
                                    if (temp.Length != 1 && (temp.Length != 3 || temp[2].equ != "/")) continue;
                                    // Replaces the pair only when ComplexDec changed them; getting
                                    // the same three tokens back means nothing was divided.
                                    if (temp.Length != 3 || !(loc.fin1[i].ea[0].equ == temp[0].equ) || !(loc.fin2[j].ea[0].equ == temp[1].equ) || !(new EquImage("/", EquType.Operator, 2).equ == temp[2].equ))
                                    {
                                        // loc2.fin1 replaces numerator factor i and loc2.fin2
                                        // replaces denominator factor j.
                                        EquFinImage loc2 = Localize(temp, temp.Length - 1);
                                        loc.Replace(i, loc2.fin1, j, loc2.fin2);
                                        many = true;
                                    }
                                }
                        if (!many)
                        {
                            continue;
                        }
                        // Rebuild and splice as in the "*" branch; an empty result becomes "1".
                        EquImage[] loc_eq = loc.FullLength() > 0 ? loc.ToEI(new EquImage("*", EquType.Operator, 2), new EquImage("/", EquType.Operator, 2)) : new EquImage[1] { new EquImage("1", EquType.Operand, 0) };
                        result = new EquImage[value.Length - length + loc_eq.Length];
                        j = 0;
                        for (i = 0; i < local - length + 1; ++i)
                            result[j++] = value[i];
                        for (i = 0; i < loc_eq.Length; ++i)
                            result[j++] = loc_eq[i];
                        for (i = local + 1; i < value.Length; ++i)
                            result[j++] = value[i];
                        value = result;
                        local = value.Length;
                        #endregion Замена знаменателя на знаменатель*знаменатель/(знаменатель*знаменатель) и деление числителя на знаменатели и числителя на знаменатели
                    }
                }
            }
            return value;
        }
        #endregion Дополнительные методы

        #region Перевод в вывод
        /// <summary>
        /// Stack of partial infix strings used while printing; finishNum counts its live entries.
        /// ToNumEI and ToSymEI size it to the token count and reset the count, so one of them must
        /// run before FinFin.
        /// </summary>
        protected FinImage[] finish;
        protected int finishNum;
        /// <summary>
        /// Joins the top stack entries for one token into a single string stored at the lowest of
        /// them; the caller then lowers finishNum by rev - 1. The scob flag marks sums and
        /// differences, which get parentheses as the right side of "-", as either side of "*" or as
        /// a power's base; e.g. a, b, c, +, * prints a*(b+c).
        /// </summary>
        public void FinFin(EquImage value)
        {
            // Quotients print as {a}/{b}, and powers as {a}^{b}, or (a)^{b} when the base is a sum
            // or contains '/', '*' or '^'; neither result is marked as a sum. "$" throws with
            // CanvasControl.Lang[1], and any other operator text or an operand token writes
            // nothing.
            if (value.type == EquType.Operator)
                if (value.equ == "+")
                    finish[finishNum - 2] = new FinImage(finish[finishNum - 2].equ + "+" + finish[finishNum - 1].equ, true);
                else if (value.equ == "-")
                    if (finish[finishNum - 1].scob)
                        finish[finishNum - 2] = new FinImage(finish[finishNum - 2].equ + "-(" + finish[finishNum - 1].equ + ")", true);
                    else
                        finish[finishNum - 2] = new FinImage(finish[finishNum - 2].equ + "-" + finish[finishNum - 1].equ, true);
                else if (value.equ == "*")
                    if (finish[finishNum - 1].scob && finish[finishNum - 2].scob)
                        finish[finishNum - 2] = new FinImage("(" + finish[finishNum - 2].equ + ")*(" + finish[finishNum - 1].equ + ")", false);
                    else if (finish[finishNum - 1].scob)
                        finish[finishNum - 2] = new FinImage(finish[finishNum - 2].equ + "*(" + finish[finishNum - 1].equ + ")", false);
                    else if (finish[finishNum - 2].scob)
                        finish[finishNum - 2] = new FinImage("(" + finish[finishNum - 2].equ + ")*" + finish[finishNum - 1].equ, false);
                    else
                        finish[finishNum - 2] = new FinImage(finish[finishNum - 2].equ + "*" + finish[finishNum - 1].equ, false);
                else if (value.equ == "/")
                    finish[finishNum - 2] = new FinImage("{" + finish[finishNum - 2].equ + "}/{" + finish[finishNum - 1].equ + "}", false);
                else if (value.equ == "^")
                    if (finish[finishNum - 2].scob || finish[finishNum - 2].equ.IndexOfAny(new char[3] { '/', '*', '^' }) > -1)
                        finish[finishNum - 2] = new FinImage("(" + finish[finishNum - 2].equ + ")^{" + finish[finishNum - 1].equ + "}", false);
                    else
                        finish[finishNum - 2] = new FinImage("{" + finish[finishNum - 2].equ + "}^{" + finish[finishNum - 1].equ + "}", false);
                else if (value.equ == "$")
                    throw new Exception(CanvasControl.Lang[1]);
                else
                    return;
            else if (value.type == EquType.Operand)
                return;
            else
            {
                // Function token: its rev arguments, lowest first, are joined with ";" in braces
                // after the function text, e.g. rev 2 gives name{a;b}, written to the first
                // argument's slot.
                string temp = value.equ + "{" + finish[finishNum - value.rev].equ;
                for (int i = 1; i < value.rev; ++i)
                    temp += ";" + finish[finishNum - value.rev + i].equ;
                finish[finishNum - value.rev] = new FinImage(temp + "}", false);
            }
        }
        /// <summary>
        /// Resets the print stack and returns a token-by-token copy of arr without simplifying, so
        /// edits to the copy leave arr's tokens alone.
        /// </summary>
        public EquImage[] ToNumEI()
        {
            finish = new FinImage[arr.Length];
            finishNum = 0;
            EquImage[] result = new EquImage[arr.Length];
            for (int i = 0; i < result.Length; ++i)
                result[i] = new EquImage(arr[i].equ, arr[i].type, arr[i].rev);
            return result;
        }
        public EquImage[] ToSymEI()
        {
            finish = new FinImage[arr.Length];
            finishNum = 0;
            // Copies the tokens because OldSimplify writes into token objects ("0", "@"), and arr
            // may share them with other expressions.
            EquImage[] result = new EquImage[arr.Length];
            for (int i = 0; i < result.Length; ++i)
                result[i] = new EquImage(arr[i].equ, arr[i].type, arr[i].rev);
            // OldSimplify runs before and after Simplify, so identities left by Simplify's rebuilt
            // fractions, such as a factor "1", are also removed.
            return OldSimplify(Simplify(OldSimplify(result)));
        }
        /// <summary>
        /// Simplifies, then evaluates the postfix tokens on the finish stack: each operand is
        /// pushed, and each operator or function token calls FinFin and then pops rev - 1 entries,
        /// leaving the whole text in finish[0].
        /// </summary>
        public override string ToString()
        {
            EquImage[] temp = ToSymEI();
            for (int i = 0; i < temp.Length; ++i)
                if (temp[i].type == EquType.Operand)
                {
                    // An operand "#" throws with the text CanvasControl.Lang[0].
                    if (temp[i].equ == "#")
                        throw new Exception(CanvasControl.Lang[0]);
                    finish[finishNum++] = new FinImage(temp[i].equ, temp[i].type, temp[i].rev, false);
                }
                else
                {
                    FinFin(temp[i]);
                    // A binary token leaves one entry where it used two; a one-operand function
                    // leaves the count unchanged.
                    finishNum -= temp[i].rev - 1;
                }
            // Depends on ToSymEI above having reset finish and finishNum.
            return finish[0].equ;
        }
        #endregion Перевод в вывод
    }

    /// <summary>
    /// Wraps one run of tokens; Simplify's factor lists hold one run per factor.
    /// </summary>
    public class EquArr
    {
        #region Свойства
        public EquImage[] ea;

        #endregion Свойства

        #region Конструкторы
        public EquArr(EquImage[] ea)
        {
            this.ea = ea;
        }
        /// <summary>
        /// Wraps a single token as a one-element run.
        /// </summary>
        public EquArr(EquImage ea)
        {
            this.ea = new EquImage[1] { ea };
        }
        #endregion Конструкторы

        #region Операторы
        /// <summary>
        /// Equal when both runs have the same length and the same token text at each position; type
        /// and rev are not compared. Simplify uses this to cancel numerator and denominator
        /// factors.
        /// </summary>
        public static bool operator ==(EquArr c1, EquArr c2)
        {
            if (c1.ea.Length != c2.ea.Length)
                return false;
            for (int i = 0; i < c1.ea.Length; ++i)
                if (c1.ea[i].equ != c2.ea[i].equ)
                    return false;
            return true;
        }
        public static bool operator !=(EquArr c1, EquArr c2)
        {
            return !(c1 == c2);
        }
        #endregion Операторы
    }
}
