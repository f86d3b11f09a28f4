using System.Drawing;

namespace BelreRex
{
	public class TextControl
	{
		public int FontHeight = 10;
		public Color[] clr;
		public EndVision Init(string str) { return null; }
		public Bitmap Click(string str, int x, int y) { return null; }
		public EndVision Drag(string str, int x, int y) { return null; }
		public EndVision InsertManager(string value) { return null; }
	}
}
