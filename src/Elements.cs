/*
 * A picture box that carries an equation string, a selection flag and an element type. It also
 * holds one Visual and one TextControl renderer. Init hands the text to the renderer that matches
 * the element type.
 */
using System.Drawing;
using System.Windows.Forms;
namespace BelreRex
{
    public class Elements : PictureBox
    {
    	public string equation;
        public Visual vis;
        public Decision dec;
        public bool select;
        public ElType et;
        public TextControl txt;

    	public Elements(string equation, bool select, int fontSize, Color[] clr, ElType et)
    	{
    		this.equation = equation;
    		this.select = select;
            vis = new Visual();
            vis.FontHeight = fontSize;
            // Visual gets its own copy of the first four colours, so clr needs at least four
            // entries, while txt below shares the caller's array.
            vis.clr = new Color[4] { clr[0], clr[1], clr[2], clr[3] };
            dec = new Decision();
            this.et = et;
            txt = new TextControl();
            txt.FontHeight = fontSize;
            txt.clr = clr;
    	}
        public EndVision Init(string value)
        {
            if (et == ElType.Equ)
                return vis.Init(value);
            else if (et == ElType.Txt)
                return txt.Init(value);
            // Element types other than Equ and Txt render nothing.
            return new EndVision(null, string.Empty);
        }
	}
}
