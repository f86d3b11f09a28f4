/*
 * Keeps two lists of token parts and rewrites them before they are flattened into one postfix run.
 * ToEI writes each side's parts in order and then one joining operator per extra part. It adds an
 * outer operator only when both sides have parts. FullLength predicts that size exactly so ToEI
 * can allocate up front. Remove, Replace and Add swap in new arrays, and the short overloads
 * forward to the four-argument forms with -1 or null for the side they leave unchanged.
 */
namespace BelreRex
{
    /// <summary>
    /// Holds a fraction's two sides as lists of parts, one EquArr per part. ToEI flattens them so
    /// that each side's operands come before the operators joining them.
    /// </summary>
    public class EquFinImage
    {
        /// <summary>
        /// A null side is skipped by ToEI and FullLength. Length, Add and the part-substituting
        /// Replace need it non-null.
        /// </summary>
        public EquArr[] fin1;
        public EquArr[] fin2;

        /// <summary>
        /// Stores the given arrays themselves, not copies, until a method here swaps in a new
        /// array.
        /// </summary>
        public EquFinImage(EquArr[] fin1, EquArr[] fin2)
        {
            this.fin1 = fin1;
            this.fin2 = fin2;
        }
        /// <summary>
        /// An EquArr with no tokens gives a null side rather than an empty one. FullLength and ToEI
        /// then skip that side and emit no opout.
        /// </summary>
        public EquFinImage(EquArr fin1, EquArr fin2)
        {
            if (fin1.ea.Length > 0)
                this.fin1 = new EquArr[] { fin1 };
            else
                this.fin1 = null;
            if (fin2.ea.Length > 0)
                this.fin2 = new EquArr[] { fin2 };
            else
                this.fin2 = null;
        }

        /// <summary>
        /// Example: fin1 parts [a] and [b c *] with fin2 part [d] give a b c * opin d opout, 7
        /// tokens. Each token, opin and opout included, is written as a new EquImage built from the
        /// original.
        /// </summary>
        public EquImage[] ToEI(EquImage opin, EquImage opout)
        {
            if (this != null)
            {
                EquImage[] res = new EquImage[FullLength()];
                int num = 0;
                if (this.fin1 != null)
                {
                    for (int i = 0; i < this.fin1.Length; i++)
                    {
                        for (int j = 0; j < this.fin1[i].ea.Length; j++)
                            res[num++] = new EquImage(this.fin1[i].ea[j]);
                    }
                    for (int i = 0; i < this.fin1.Length - 1; i++)
                        res[num++] = new EquImage(opin);
                }
                if (this.fin2 != null)
                {
                    for (int i = 0; i < this.fin2.Length; i++)
                    {
                        for (int j = 0; j < this.fin2[i].ea.Length; j++)
                            res[num++] = new EquImage(this.fin2[i].ea[j]);
                    }
                    for (int i = 0; i < this.fin2.Length - 1; i++)
                        res[num++] = new EquImage(opin);
                }
                // The outer operator needs a part on both sides. With fin2 null or empty, the run
                // ends after fin1's joiners.
                if (this.fin1 != null && this.fin1.Length > 0 && this.fin2 != null && this.fin2.Length > 0)
                    res[num] = new EquImage(opout);
                return res;
            }
            else
                return null;
        }
        /// <summary>
        /// Must match ToEI's writes one for one, or ToEI overruns or leaves a null slot. For the
        /// example above: 4 tokens plus 1 joiner, 1 token plus 0 joiners, plus 1 outer operator,
        /// which gives 7.
        /// </summary>
        public int FullLength()
        {
            int num = 0;
            if (this.fin1 != null && this.fin1.Length > 0)
            {
                for (int i = 0; i < this.fin1.Length; i++)
                    num += this.fin1[i].ea.Length;
                num += this.fin1.Length - 1;
            }
            if (this.fin2 != null && this.fin2.Length > 0)
            {
                for (int i = 0; i < this.fin2.Length; i++)
                    num += this.fin2[i].ea.Length;
                num += this.fin2.Length - 1;
            }
            if (this.fin1 != null && this.fin1.Length > 0 && this.fin2 != null && this.fin2.Length > 0)
                num++;
            return num;
        }
        /// <summary>
        /// Counts tokens only, without joiners or the outer operator, then subtracts one, so sides
        /// of 3 and 2 tokens give 4. Both sides must be non-null.
        /// </summary>
        public int Length()
        {
            int num = 0;
            for (int i = 0; i < this.fin1.Length; i++)
                num += this.fin1[i].ea.Length;
            for (int i = 0; i < this.fin2.Length; i++)
                num += this.fin2[i].ea.Length;
            return num - 1;
        }
        /// <summary>
        /// Each index must be a valid part index, or -1 to leave that side alone. Otherwise the
        /// copy loop writes past tmp and throws. Removing fin1's only part leaves a lone 1, while
        /// removing fin2's only part empties it. Example: fin1 [x], fin2 [y] and Remove(0, 0) leave
        /// fin1 [1] and fin2 empty, so ToEI then gives just 1.
        /// </summary>
        public void Remove(int i1, int i2)
        {
            bool flag1 = false;
            bool flag2 = false;
            if (i1 != -1 && this.fin1 != null && this.fin1.Length > 0)
                if (this.fin1.Length == 1)
                {
                    this.fin1 = new EquArr[] { new EquArr(new EquImage("1", EquType.Operand, 0)) };
                    flag1 = true;
                }
                else
                {
                    EquArr[] tmp = new EquArr[this.fin1.Length - 1];
                    int j = 0;
                    for (int i = 0; i < this.fin1.Length; i++)
                        if (i != i1)
                            tmp[j++] = this.fin1[i];
                    this.fin1 = tmp;
                }
            if (i2 != -1 && this.fin2 != null && this.fin2.Length > 0)
            {
                if (this.fin2.Length == 1)
                    flag2 = true;
                EquArr[] tmp = new EquArr[this.fin2.Length - 1];
                int j = 0;
                for (int i = 0; i < this.fin2.Length; i++)
                    if (i != i2)
                        tmp[j++] = this.fin2[i];
                this.fin2 = tmp;
            }
            if (flag1)
                if (flag2)
                    this.fin2 = new EquArr[] {};
        }
        /// <summary>
        /// Only the first element of each replacement array is used. A null or empty replacement
        /// removes the part through Remove instead, so on fin1 a last part becomes 1 and on fin2 it
        /// vanishes.
        /// </summary>
        public void Replace(int i1, EquArr[] c1, int i2, EquArr[] c2)
        {
            if (i1 != -1 && c1 != null && c1.Length > 0)
            {
                EquArr[] tmp = new EquArr[fin1.Length];
                int j = 0;
                for (int i = 0; i < i1; i++)
                    tmp[j++] = this.fin1[i];
                tmp[j++] = c1[0];
                for (int i = i1 + 1; i < this.fin1.Length; i++)
                    tmp[j++] = this.fin1[i];
                this.fin1 = tmp;
            }
            else if (i1 != -1)
                Remove(i1, -1);
            if (i2 != -1 && c2 != null && c2.Length > 0)
            {
                EquArr[] tmp = new EquArr[fin2.Length];
                int j = 0;
                for (int i = 0; i < i2; i++)
                    tmp[j++] = this.fin2[i];
                tmp[j++] = c2[0];
                for (int i = i2 + 1; i < this.fin2.Length; i++)
                    tmp[j++] = this.fin2[i];
                this.fin2 = tmp;
            }
            else if (i2 != -1)
                Remove(-1, i2);
        }
        /// <summary>
        /// Part i1 becomes two parts, the first part of each side of c1, so fin1 grows by one. If
        /// c1 lacks a side nothing changes, unlike the EquArr overload, which removes.
        /// </summary>
        public void Replace(int i1, EquFinImage c1, int i2, EquFinImage c2)
        {
            if (i1 != -1 && c1 != null && c1.fin1 != null && c1.fin2 != null && c1.fin1.Length > 0 && c1.fin2.Length > 0)
            {
                EquArr[] tmp = new EquArr[this.fin1.Length + 1];
                int j = 0;
                for (int i = 0; i < i1; i++)
                    tmp[j++] = this.fin1[i];
                tmp[j++] = c1.fin1[0];
                tmp[j++] = c1.fin2[0];
                for (int i = i1 + 1; i < this.fin1.Length; i++)
                    tmp[j++] = this.fin1[i];
                this.fin1 = tmp;
            }
            if (i2 != -1 && c2 != null && c2.fin1 != null && c2.fin2 != null && c2.fin1.Length > 0 && c2.fin2.Length > 0)
            {
                EquArr[] tmp = new EquArr[this.fin2.Length + 1];
                int j = 0;
                for (int i = 0; i < i2; i++)
                    tmp[j++] = this.fin2[i];
                tmp[j++] = c2.fin1[0];
                tmp[j++] = c2.fin2[0];
                for (int i = i2 + 1; i < this.fin2.Length; i++)
                    tmp[j++] = this.fin2[i];
                this.fin2 = tmp;
            }
        }
        /// <summary>
        /// Part i1 of fin1 only; fin2 is left alone.
        /// </summary>
        public void Remove(int i1)
        {
            Remove(i1, -1);
        }
        public void Replace(int i1, EquArr[] c1)
        {
            Replace(i1, c1, -1, null);
        }
        /// <summary>
        /// c2 is null here, so a non-negative i2 removes part i2 of fin2 while part i1 of fin1 is
        /// replaced.
        /// </summary>
        public void Replace(int i1, EquArr[] c1, int i2)
        {
            Replace(i1, c1, i2, null);
        }
        /// <summary>
        /// Both sides of a product c1 take the place of part i1 of fin1.
        /// </summary>
        public void Replace(int i1, EquFinImage c1)
        {
            Replace(i1, c1, -1, null);
        }
        /// <summary>
        /// Appends the first element of c1 to fin1 and of c2 to fin2. A null argument leaves its
        /// side unchanged, and a side being extended must already be non-null.
        /// </summary>
        public void Add(EquArr[] c1, EquArr[] c2)
        {
            if (c1 != null)
            {
                EquArr[] tmp = new EquArr[fin1.Length + 1];
                int j = 0;
                for (int i = 0; i < this.fin1.Length; i++, j++)
                    tmp[j] = this.fin1[i];
                tmp[j++] = c1[0];
                this.fin1 = tmp;
            }
            if (c2 != null)
            {
                EquArr[] tmp = new EquArr[this.fin2.Length + 1];
                int j = 0;
                for (int i = 0; i < this.fin2.Length; i++, j++)
                    tmp[j] = this.fin2[i];
                tmp[j++] = c2[0];
                this.fin2 = tmp;
            }
        }
        /// <summary>
        /// Both sides of a product c1 join fin1.
        /// </summary>
        public void Add(EquFinImage c1)
        {
            Add(c1, null);
        }
        /// <summary>
        /// Each non-null argument appends two parts, the first of each of its sides, so it needs
        /// both sides with at least one part.
        /// </summary>
        public void Add(EquFinImage c1, EquFinImage c2)
        {
            if (c1 != null)
            {
                EquArr[] tmp = new EquArr[this.fin1.Length + 2];
                int j = 0;
                for (int i = 0; i < this.fin1.Length; i++, j++)
                    tmp[j] = this.fin1[i];
                tmp[j++] = c1.fin1[0];
                tmp[j++] = c1.fin2[0];
                this.fin1 = tmp;
            }
            if (c2 != null)
            {
                EquArr[] tmp = new EquArr[this.fin2.Length + 2];
                int j = 0;
                for (int i = 0; i < this.fin2.Length; i++, j++)
                    tmp[j] = this.fin2[i];
                tmp[j++] = c2.fin1[0];
                tmp[j++] = c2.fin2[0];
                this.fin2 = tmp;
            }
        }
    }
}
