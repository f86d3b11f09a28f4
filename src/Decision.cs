/*
 * Expands user definitions inside a postfix token list, reduces certain calls symbolically, and
 * then evaluates or renders the result. Decision.Numeric and Symbolic both go through Common,
 * which sets static number settings and wraps Simple.SimpleDecision between two
 * ParamWizard.Alternative passes. Numeric then hands the tokens to Equ, to Graph when the list
 * ends in a Type[1] call, or to a polar formatting path for Type[45]. Argument boundaries in the
 * postfix lists are found by walking back from a call and adding each token's rev minus one.
 * BitmapSaver separately writes an Image as an uncompressed 24-bit BMP.
 */
using System;
using System.IO;
using System.Drawing;

namespace BelreRex
{
    /// <summary>
    /// One named definition: equ is its name and ans its postfix body. A definition of type Operand
    /// is substituted for a bare operand by ParamInserter; one with var names is inlined by
    /// VarInserter when it is called with exactly var.Length arguments.
    /// </summary>
    public class Parametr
    {
        public string equ;
        public EquImage[] ans;
        public EquType type;
        /// <summary>
        /// Parameter names in argument order; argument k replaces occurrences of var[k] in ans. The
        /// first constructor leaves it null, and VarInserter then never matches the definition.
        /// </summary>
        public string[] var;

        /// <summary>
        /// Value definition: type Operand and no parameter names, so only ParamInserter uses it.
        /// </summary>
        public Parametr(string equ, EquImage[] ans)
        {
            this.equ = equ;
            this.ans = ans;
            this.type = EquType.Operand;
            this.var = null;
        }

        /// <summary>
        /// Function definition; VarInserter matches it by name, Function type and a call rev equal
        /// to var.Length.
        /// </summary>
        public Parametr(string equ, EquImage[] ans, string[] var)
        {
            this.equ = equ;
            this.ans = ans;
            this.type = EquType.Function;
            this.var = var;
        }

        /// <summary>
        /// Lets the caller set the type directly; VarInserter uses it to build working copies that
        /// keep the original type.
        /// </summary>
        public Parametr(string equ, EquImage[] ans, string[] var, EquType type)
        {
            this.equ = equ;
            this.ans = ans;
            this.var = var;
            this.type = type;
        }
    }

    /// <summary>
    /// Rewrites postfix token lists by inlining the definitions in pars. Definition i is expanded
    /// with paramCount i, so it can use only definitions stored before it, while the caller's
    /// expression sees all of them.
    /// </summary>
    public class ParamWizard
    {
        /// <summary>
        /// Definitions by index; a null entry is skipped everywhere.
        /// </summary>
        public Parametr[] pars;

        public ParamWizard(Parametr[] pars) => this.pars = pars;

        /// <summary>
        /// Marks positions that must not be substituted: inside the arguments of each Type[0] call,
        /// every operand spelled like the token just before the call. The walk back adds rev minus
        /// one per token and stops once the count reaches zero, so numOfVars ends as the number of
        /// argument tokens.
        /// </summary>
        private bool[] DiffVariables(EquImage[] value)
        {
            bool[] bl = new bool[value.Length];
            bl.Initialize();
            for (int i = 0; i < value.Length; i++)
                if (value[i].type == EquType.Function && value[i].equ == CanvasControl.Type[0])
                {
                    int count = value[i].rev;
                    int rev = value[i].rev;
                    int b = i - 1;
                    int numOfVars = 0;
                    // Example with rev 2 over [a, b, +, x, call], operands at rev 0 and + at rev
                    // 2: x takes count from 2 to 1, closing the second argument; +, b and a take
                    // it to 2, 1, 0, closing the first. The loop then stops with numOfVars 4.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        numOfVars++;
                        count += value[j].rev - 1;
                        if (count == rev - 1)
                        {
                            rev--;
                            b = j - 1;
                        }
                        if (count <= 0) break;
                    }
                    // Only operands equal to value[i - 1] are protected; other names inside the
                    // call stay open to substitution.
                    for (int q = i - 1; q >= i - numOfVars; q--)
                        if (value[q].type == EquType.Operand && value[q].equ == value[i - 1].equ)
                            bl[q] = true;
                }
            return bl;
        }

        /// <summary>
        /// Inlines function calls first and value definitions second, in the definitions and then
        /// in value. Bodies are replaced in place in index order, so a later definition sees
        /// earlier ones already expanded, and the changed pars persist for later calls on this
        /// wizard.
        /// </summary>
        public EquImage[] Alternative(EquImage[] value)
        {
            for (int i = 0; i < pars.Length; i++)
                if (pars[i] != null)
                    pars[i].ans = VarInserter(pars[i].ans, i);
            value = VarInserter(value, pars.Length);
            for (int i = 0; i < pars.Length; i++)
                if (pars[i] != null)
                    pars[i].ans = ParamInserter(pars[i].ans, i);
            return ParamInserter(value, pars.Length);
        }

        /// <summary>
        /// Each call of a function definition among the first paramCount is replaced, together with
        /// its g argument tokens, by a copy of the body in which each parameter name is swapped for
        /// the matching argument's tokens. The scan runs from the end; if two definitions match,
        /// the higher index wins.
        /// </summary>
        private EquImage[] VarInserter(EquImage[] value, int paramCount)
        {
            for (int i = value.Length - 1; i >= 0; i--)
            {
                for (int a = paramCount - 1; a >= 0; a--)
                    if (pars[a] != null && value[i].equ == pars[a].equ && value[i].type == pars[a].type
                        && pars[a].var != null && value[i].rev == pars[a].var.Length)
                    {
                        //отделяем переменные
                        OPZAlg[] sbrs = new OPZAlg[pars[a].var.Length];
                        // count and rev work as in DiffVariables. b is the last index of the
                        // argument being collected, and f fills sbrs from its end because the
                        // arguments are met last first.
                        int count = value[i].rev;
                        int rev = value[i].rev;
                        int b = i - 1;
                        int f = sbrs.Length - 1;
                        //количество элементов переменных
                        int g = 0;
                        // Splits the call's operands into sbrs in argument order, counting as in
                        // DiffVariables. g ends as the total token count of all arguments.
                        for (int j = i - 1; j >= 0; j--)
                        {
                            count += value[j].rev - 1;
                            if (count == rev - 1)
                            {
                                // Argument f spans indices j through b, which is b - j + 1 tokens.
                                sbrs[f] = new OPZAlg(new EquImage[b - j + 1]);
                                int c = j;
                                int k = 0;
                                for (; c <= b; c++, k++, g++)
                                    sbrs[f].arr[k] = value[c];
                                rev--;
                                f--;
                                b = j - 1;
                            }
                            if (count <= 0) break;
                        }

                        //рабочая копия функции
                        Parametr[] paramcopy = new Parametr[pars.Length];
                        // Deep copy of the definitions, so substituting arguments leaves
                        // pars[a].ans intact for later calls. An empty slot stays empty.
                        for (int k = 0; k < pars.Length; k++)
                        {
                            if (pars[k] == null) continue;
                            EquImage[] ccc = new EquImage[pars[k].ans.Length];
                            string[] vvv = null;
                            if (pars[k].var != null)
                            {
                                vvv = new string[pars[k].var.Length];
                                for (int j = 0; j < vvv.Length; j++) vvv[j] = pars[k].var[j];
                            }
                            for (int j = 0; j < ccc.Length; j++)
                                ccc[j] = new EquImage(pars[k].ans[j].equ, pars[k].ans[j].type, pars[k].ans[j].rev);
                            paramcopy[k] = new Parametr(pars[k].equ, ccc, vvv, pars[k].type);
                        }

                        // Protected positions of the copied body, so an operand that DiffVariables
                        // marks keeps its name even when it equals a parameter name.
                        bool[] bl = DiffVariables(paramcopy[a].ans);

                        //замена переменных в выбранной функции
                        //проходимся по вообще всей функции
                        for (int j = 0; j < paramcopy[a].ans.Length; j++)
                            //проходимся по всем переменным данной функции
                            for (int k = 0; k < paramcopy[a].var.Length; k++)
                                //когда находим в функции переменную-функцию lambda выбранного выше параметра
                                if (paramcopy[a].ans[j].equ == paramcopy[a].var[k] && !bl[j])
                                {
                                    //создаем новый массив элементов функции
                                    EquImage[] tmp = new EquImage[paramcopy[a].ans.Length + sbrs[k].arr.Length - 1];
                                    // The body grows by the argument length minus the one name
                                    // token it replaces: for body [p, 2, *] with p bound to [a, b,
                                    // +], tmp becomes [a, b, +, 2, *].
                                    int h = 0;
                                    //записываем все что было до этого места рабочей копии функции
                                    for (h = 0; h < j; h++)
                                        tmp[h] = paramcopy[a].ans[h];
                                    //записываем вместо переменной свое значение
                                    for (int t = 0; t < sbrs[k].arr.Length; t++, h++)
                                        tmp[h] = sbrs[k].arr[t];
                                    //записываем то, что остальсь до конца функции
                                    for (int t = j + 1; h < tmp.Length; h++, t++)
                                        tmp[h] = paramcopy[a].ans[t];
                                    paramcopy[a].ans = tmp;
                                    // Skips the inserted tokens so an argument is not scanned for
                                    // parameter names again, not even by the later parameters.
                                    // bl is rebuilt because the indices have shifted.
                                    j += sbrs[k].arr.Length - 1;
                                    bl = DiffVariables(paramcopy[a].ans);
                                    break;
                                }

                        //удаляем параметр-функцию и вместо него пишем параметр-переменную с ее возвращаемым значением
                        EquImage[] tmpt = new EquImage[value.Length + paramcopy[a].ans.Length - 1 - g];
                        int o = 0;
                        for (o = 0; o < i - g; o++)
                            tmpt[o] = value[o];
                        for (int q = 0; q < paramcopy[a].ans.Length; q++, o++)
                            tmpt[o] = paramcopy[a].ans[q];
                        for (int q = i + 1; q < value.Length; q++, o++)
                            tmpt[o] = value[q];
                        //заставляем указатель правильно указывать на необходимый элемент
                        i += paramcopy[a].ans.Length - 1 - g;
                        // i now points at the last inserted token, so the outer loop's decrement
                        // continues through the expansion and calls that the body brings in are
                        // expanded as well.
                        value = tmpt;
                        break;
                    }
            }
            return value;
        }

        /// <summary>
        /// Replaces each unprotected operand named like a value definition among the first
        /// paramCount with that definition's body tokens. As in VarInserter, i moves to the last
        /// inserted token so nested definitions expand on the way down, and bl is rebuilt after
        /// every splice because the indices shift.
        /// </summary>
        private EquImage[] ParamInserter(EquImage[] value, int paramCount)
        {
            bool[] bl = DiffVariables(value);

            for (int i = value.Length - 1; i >= 0; i--)
                for (int a = paramCount - 1; a >= 0; a--)
                    if (pars[a] != null && value[i].equ == pars[a].equ && value[i].type == EquType.Operand && pars[a].type == EquType.Operand && !bl[i])
                    {
                        // An expression ending in a Type[1] call is passed to Graph by Numeric; in
                        // that case a definition named "x" is left unsubstituted.
                        if (value[value.Length - 1].type == EquType.Function && value[value.Length - 1].equ == CanvasControl.Type[1] && pars[a].type == EquType.Operand && pars[a].equ == "x")
                        {
                            continue;
                        }
                        // Example: value [x, 1, +] with x defined as [2, 3, *] becomes [2, 3, *,
                        // 1, +], of length 3 + 3 - 1.
                        EquImage[] tmp = new EquImage[value.Length + pars[a].ans.Length - 1];
                        int k = 0;
                        for (k = 0; k < i; k++)
                            tmp[k] = value[k];
                        for (int j = 0; j < pars[a].ans.Length; j++, k++)
                            tmp[k] = pars[a].ans[j];
                        for (int j = i + 1; j < value.Length; j++, k++)
                            tmp[k] = value[j];
                        i += pars[a].ans.Length - 1;
                        value = tmp;
                        bl = DiffVariables(value);
                        break;
                    }
            return value;
        }
    }

    /// <summary>
    /// Entry point for a postfix token list: Numeric evaluates it to text and Symbolic returns
    /// OPZAlg's rendering. Both turn any exception into an err{...} string instead of throwing.
    /// </summary>
    public class Decision
    {
        /// <summary>
        /// Recreated from fixed fractions on every Common call.
        /// </summary>
        public static Complex ei;
        private ParamWizard param;

        public Decision()
        {
        }

        /// <summary>
        /// Sets static number settings that apply process-wide until the next call. It then expands
        /// definitions, runs SimpleDecision and expands again. The second expansion reaches
        /// variables that DiffVariables protected while their Type[0] call still existed.
        /// </summary>
        protected EquImage[] Common(EquImage[] image, ParamWizard param, FractionType fraction, int num, int length, AnswerType answer, SysSettings sysset, CornerType corner)
        {
            Drob.fraction = fraction;
            Drob.num = num;
            SuperLong.maxLength = length;
            Sys.answer = answer;
            Sys.sysset = sysset;
            Complex.corner = corner;
            this.param = param;
            ei = new Complex(new Drob(new SuperLong(4779840L), new SuperLong(8846603L)), new Drob(new SuperLong(2158055L), new SuperLong(2564622L)));
            Simple simple = new Simple();
            // The inner Alternative expands the input, SimpleDecision reduces Type[0], Type[2],
            // Type[53] and Type[54] calls, and the outer Alternative expands what that reduction
            // exposed. Both passes change param's stored definitions.
            return param.Alternative(simple.SimpleDecision(param.Alternative(image)));
        }

        public string Numeric(EquImage[] image, ParamWizard param, FractionType fraction, int num, int length, AnswerType answer, SysSettings sysset, CornerType corner)
        {
            try
            {
                image = Common(image, param, fraction, num, length, answer, sysset, corner);
                Equ equ = new Equ();
                // A final Type[1] call is a graph request, and Graph produces the answer string.
                if (image[image.Length - 1].equ == CanvasControl.Type[1])
                {
                    Graph graph = new Graph();
                    return graph.GraphicsDecision(image);
                }
                else if (image[image.Length - 1].equ == CanvasControl.Type[45])
                {
                    // The tokens are copied and the last one is swapped for a function token named
                    // xy2pol with rev 1, so that EquDecision returns a pair of values.
                    EquImage[] image1 = new EquImage[image.Length];
                    int i;
                    for (i = 0; i < image.Length; i++)
                        image1[i] = new EquImage(image[i].equ, image[i].type, image[i].rev);
                    image1[image1.Length - 1] = new EquImage("xy2pol", EquType.Function, 1);
                    // Every occurrence of Type[41] + "{" is removed, then the final character, and
                    // the rest is split on ';'. The first part becomes the factor and the second
                    // the angle: "2;0.5}" gives "2*(cos{0.5}+i*sin{0.5})".
                    string str = equ.EquDecision(image1).Replace(CanvasControl.Type[41] + "{", "");
                    string[] ans = str.Remove(str.Length - 1).Split(';');
                    return ans[0] + "*(cos{" + ans[1] + "}+i*sin{" + ans[1] + "})";
                }
                else
                    return equ.EquDecision(image);
            }
            catch (Exception e)
            {
                // Any failure, including FormatException from Convert.ToInt16 inside Equ, comes
                // back as err{message}.
                return "err{" + e.Message + "}";
            }
        }

        public string Symbolic(EquImage[] image, ParamWizard param, FractionType fraction, int num, int length, AnswerType answer, SysSettings sysset, CornerType corner)
        {
            try
            {
                image = Common(image, param, fraction, num, length, answer, sysset, corner);
                OPZAlg opz = new OPZAlg(image);
                return opz.ToString();
            }
            catch (Exception e)
            {
                return "err{" + e.Message + "}";
            }
        }
    }

    /// <summary>
    /// Writes an Image as an uncompressed 24-bit BMP with the standard 14-byte file header and
    /// 40-byte info header, 54 bytes in all.
    /// </summary>
    public class BitmapSaver
    {
        /// <summary>
        /// File.Create creates or truncates the file, and the using block closes it even if
        /// encoding throws.
        /// </summary>
        public static void SaveBitmapToFile(Image image, string szPath)
        {
            using (FileStream fs = File.Create(szPath))
                SaveBitmapToStream(image, fs);
        }

        public static void SaveBitmapToStream(Image image, Stream stream)
        {
            // The cast throws InvalidCastException for an Image that is not a Bitmap.
            Bitmap bt = (Bitmap)image;
            // Each row holds 3 bytes per pixel, padded up to a multiple of 4: a width of 5 gives
            // 15 bytes, and (15 + 3) & ~3 = 16.
            int nSize = 54 + bt.Height * ((bt.Width * 3 + 3) & ~3);

            byte[] bFile = new byte[nSize];

            // -- filehdr --
            bFile[0] = 0x42; // 'B'
            bFile[1] = 0x4d; // 'M'
            // Total file size, little-endian.
            bFile[2] = (byte)nSize;
            bFile[3] = (byte)(nSize >> 8);
            bFile[4] = (byte)(nSize >> 16);
            bFile[5] = (byte)(nSize >> 24);
            // Pixel data starts at offset 54, right after both headers.
            bFile[10] = 0x36;
            // -- bmpinfo --
            bFile[14] = 0x28;
            // Width and height, little-endian; a positive height means the rows are stored
            // bottom-up.
            bFile[18] = (byte)bt.Width;
            bFile[19] = (byte)(bt.Width >> 8);
            bFile[20] = (byte)(bt.Width >> 16);
            bFile[21] = (byte)(bt.Width >> 24);
            bFile[22] = (byte)bt.Height;
            bFile[23] = (byte)(bt.Height >> 8);
            bFile[24] = (byte)(bt.Height >> 16);
            bFile[25] = (byte)(bt.Height >> 24);
            // One plane and 24 bits per pixel. Compression stays 0, like every header byte not set
            // here, because new arrays are zero-filled.
            bFile[26] = 0x01;
            bFile[28] = 0x18;
            // Size of the pixel data alone.
            bFile[34] = (byte)(nSize - 54);
            bFile[35] = (byte)((nSize - 54) >> 8);
            bFile[36] = (byte)((nSize - 54) >> 16);
            bFile[37] = (byte)((nSize - 54) >> 24);

            int n = 54;
            // Rows go from the bottom row up to match the positive height.
            for (int i = bt.Height - 1; i >= 0; i--)
            {
                for (int j = 0; j < bt.Width; j++)
                {
                    // ToArgb puts blue in the lowest byte, then green and red, so the three bytes
                    // come out in BMP's blue-green-red order and alpha is dropped.
                    int color = bt.GetPixel(j, i).ToArgb();

                    bFile[n++] = (byte)(color);
                    bFile[n++] = (byte)(color >> 8);
                    bFile[n++] = (byte)(color >> 16);
                }
                // Padding bytes are skipped rather than written, because the array already holds
                // zeros there.
                int align = bt.Width * 3 % 4;
                if (align > 0)
                    n += 4 - align;
            }

            stream.Write(bFile, 0, bFile.Length);
        }
    }

    /// <summary>
    /// Reduces calls in a postfix list before evaluation: each Type[0], Type[2], Type[53] or
    /// Type[54] call is replaced, together with its arguments, by the token list that Dif returns.
    /// </summary>
    public class Simple
    {
        private EquImage[] image;
        //частичные решения
        private Sys[] finish;
        //место операнда в массиве частичных решений
        private int finishNum;
        private int i;

        public Simple()
        {
        }

        /// <summary>
        /// Walks left to right; because postfix places inner calls before outer ones, an argument
        /// reaching Dif has already been reduced. After a splice, i sits on the last inserted
        /// token, so the inserted result is not scanned again.
        /// </summary>
        public EquImage[] SimpleDecision(EquImage[] value)
        {
            Dif dif = new Dif();
            Equ equ = new Equ();
            image = value;
            finish = new Sys[image.Length];
            finishNum = 0;
            i = 0;
            for (; i < image.Length; i++)
            {
                if (image[i].type == EquType.Function)
                {
                    if (image[i].equ == CanvasControl.Type[0])
                    {
                        // Arguments are split exactly as in ParamWizard.VarInserter, and c ends as
                        // their total token count.
                        OPZAlg[] sbrs = new OPZAlg[image[i].rev];
                        int count = image[i].rev;
                        int rev = image[i].rev;
                        int b = i - 1;
                        int f = sbrs.Length - 1;
                        //количество элементов производной
                        int c = 0;
                        for (int j = i - 1; j >= 0; j--)
                        {
                            count += image[j].rev - 1;
                            if (count == rev - 1)
                            {
                                sbrs[f] = new OPZAlg(new EquImage[b - j + 1]);
                                int w = j;
                                int l = 0;
                                for (; w <= b; w++, l++, c++)
                                    sbrs[f].arr[l] = image[w];
                                rev--;
                                f--;
                                b = j - 1;
                            }
                            if (count <= 0) break;
                        }
                        // Type[0] hands DifDec the arguments plus the call token itself, c + 1
                        // fresh copies, so it receives a complete postfix call.
                        EquImage[] tmpImage = new EquImage[c + 1];
                        int d = c;
                        for (int j = i; j >= i - c; j--, d--)
                            tmpImage[d] = new EquImage(image[j].equ, image[j].type, image[j].rev);
                        // The replacement covers indices i - c through i; tmp is sized to drop
                        // those c + 1 tokens and add s.
                        EquImage[] s = dif.DifDec(tmpImage).dif.ToNumEI();
                        EquImage[] tmp = new EquImage[image.Length + s.Length - 1 - c];
                        int k = 0;
                        for (k = 0; k < i - c; k++) tmp[k] = image[k];
                        for (int j = 0; j < s.Length; j++, k++) tmp[k] = s[j];
                        for (int j = i + 1; j < image.Length; j++, k++) tmp[k] = image[j];
                        i += s.Length - 1 - c;
                        image = tmp;
                    }
                    else if (image[i].equ == CanvasControl.Type[2] || image[i].equ == CanvasControl.Type[53] || image[i].equ == CanvasControl.Type[54])
                    {
                        OPZAlg[] sbrs = new OPZAlg[image[i].rev];
                        int count = image[i].rev;
                        int rev = image[i].rev;
                        int b = i - 1;
                        int f = sbrs.Length - 1;
                        //количество элементов подвыражений
                        int c = 0;
                        for (int j = i - 1; j >= 0; j--)
                        {
                            count += image[j].rev - 1;
                            if (count == rev - 1)
                            {
                                sbrs[f] = new OPZAlg(new EquImage[b - j + 1]);
                                int w = j;
                                int l = 0;
                                for (; w <= b; w++, l++, c++)
                                    sbrs[f].arr[l] = image[w];
                                rev--;
                                f--;
                                b = j - 1;
                            }
                            if (count <= 0) break;
                        }

                        // These calls get only the c argument tokens as copies; Type[53] and
                        // Type[54] use the split sbrs instead and differ only in the flag passed.
                        EquImage[] tmpImage = new EquImage[c];

                        int d = i - 1;
                        for (int j = c - 1; d >= i - c; j--, d--)
                            tmpImage[j] = new EquImage(image[d].equ, image[d].type, image[d].rev);
                        EquImage[] s = null;
                        if (image[i].equ == CanvasControl.Type[2]) s = dif.SymbolSimplify(tmpImage);
                        else if (image[i].equ == CanvasControl.Type[53]) s = dif.SymbolIteration(sbrs, true);
                        else if (image[i].equ == CanvasControl.Type[54]) s = dif.SymbolIteration(sbrs, false);
                        EquImage[] tmp = new EquImage[image.Length + s.Length - 1 - c];

                        int k = 0;
                        for (k = 0; k < i - c; k++) tmp[k] = image[k];
                        for (int j = 0; j < s.Length; j++, k++) tmp[k] = s[j];
                        for (int j = i + 1; j < image.Length; j++, k++) tmp[k] = image[j];
                        i += s.Length - 1 - c;
                        image = tmp;
                    }
                }
                // finishNum follows the stack depth the tokens would produce: a token with rev r
                // takes r entries and leaves one.
                finishNum -= image[i].rev - 1;
            }
            return image;
        }
    }
}
