using System.Collections;
using System.Drawing;

namespace BelreRex
{
    /// <summary>
    /// What Visual and TextControl hand back: the drawn bitmap and the text it shows.
    /// </summary>
    public class EndVision
    {
        public Bitmap bmp;
        public string equ;

        public EndVision(Bitmap bmp, string equ)
        {
            this.bmp = bmp;
            this.equ = equ;
        }
    }

    /// <summary>
    /// One drawn piece of the formula on Visual's finish stack. els lists the token numbers
    /// inside, each followed by "_"; center is the piece's centre line.
    /// </summary>
    public class VisEqu
    {
        public Bitmap bmp;
        public string equ;
        public int center;
        public string els;
        public int layer;
        public int num;

        public VisEqu(Bitmap bmp, string equ, int center, string els, int layer, int num)
        {
            this.bmp = bmp;
            this.equ = equ;
            this.center = center;
            this.els = els;
            this.layer = layer;
            this.num = num;
        }

        public VisEqu(VisEqu value)
            : this(value.bmp, value.equ, value.center, value.els, value.layer, value.num)
        {
        }
    }

    /// <summary>
    /// Where token num is drawn in the final bitmap (absX, absY, width, height), for clicks and
    /// selection. top lists the token numbers under this token, each followed by "_"; open and
    /// close are the tokens of the bracket pair around it (-1 when none); a mono token is hit as a
    /// whole, and sin shifts where its characters are hit.
    /// </summary>
    public class MemEqu
    {
        public string equ;
        public int absX, absY, height, width, num;
        public EquType type;
        public string top;
        public bool visible;
        public int open, close, layer;
        public bool mono;
        public int sin;

        public MemEqu(string equ, int absX, int absY, int height, int width, int num, string self, EquType type,
            string top, bool visible, object reserved1, object reserved2, int open, int close, int layer, bool mono, int sin)
        {
            this.equ = equ;
            this.absX = absX;
            this.absY = absY;
            this.height = height;
            this.width = width;
            this.num = num;
            this.type = type;
            this.top = top;
            this.visible = visible;
            this.open = open;
            this.close = close;
            this.layer = layer;
            this.mono = mono;
            this.sin = sin;
        }
    }

    /// <summary>
    /// One undo step: the text and the cursor.
    /// </summary>
    public class Undos
    {
        public string equ;
        public int[] watch;

        public Undos(string equ, int[] watch)
        {
            this.equ = equ;
            this.watch = watch;
        }
    }

    /// <summary>
    /// Visual's token tables, built once and shared.
    /// </summary>
    public class Hashmap
    {
        public static Hashtable classic_case;
        public static Hashtable classic_init;
    }

    /// <summary>
    /// Вложенный вывод формулы; FinImage.scob помечает сумму или разность.
    /// </summary>
    public class FinImage : EquImage
    {
        public bool scob;

        public FinImage(string equ, bool scob)
            : this(equ, EquType.Operand, 0, scob)
        {
        }

        public FinImage(string equ, EquType type, int rev, bool scob)
            : base(equ, type, rev)
        {
            this.scob = scob;
        }
    }
}
