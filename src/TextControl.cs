using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelreRex
{
	/// <summary>
	/// Текстовый блок: строки через "\r", курсор и выделение по символам
	/// </summary>
	public class TextControl
	{
		/// <summary>
		/// Размер шрифта
		/// </summary>
		public int FontHeight = 10;
		/// <summary>
		/// Цвета: текст, выделенный текст, фон, выделение
		/// </summary>
		public Color[] clr = new Color[4] {
			SystemColors.WindowText, SystemColors.HighlightText, SystemColors.Window, SystemColors.Highlight
		};
		/// <summary>
		/// Текст блока
		/// </summary>
		protected string text = "";
		/// <summary>
		/// Курсор и начало выделения (позиции в тексте); -1 - нет курсора
		/// </summary>
		protected int cursor = 0, anchor = -1;
		protected StringFormat format = new StringFormat(StringFormat.GenericTypographic);

		public TextControl()
		{
			// Пробелы в конце строки тоже занимают место
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
		}

		/// <summary>
		/// Начальная инициализация: без курсора и выделения
		/// </summary>
		public EndVision Init(string str)
		{
			text = str;
			cursor = -1;
			anchor = -1;
			return Draw();
		}
		public Bitmap Click(string str, int x, int y)
		{
			text = str;
			cursor = Place(x, y);
			anchor = cursor;
			return Draw().bmp;
		}
		/// <summary>
		/// Выделение от точки нажатия; null, если ничего не изменилось
		/// </summary>
		public EndVision Drag(string str, int x, int y)
		{
			text = str;
			int p = Place(x, y);
			if (p == cursor || anchor < 0) return null;
			cursor = p;
			return Draw();
		}
		public EndVision InsertManager(string value)
		{
			if (cursor < 0 || cursor > text.Length) cursor = text.Length;
			int a = Math.Min(cursor, anchor < 0 ? cursor : anchor), b = Math.Max(cursor, anchor);
			bool selected = anchor > -1 && a != b;
			string[] lines = text.Split('\r');
			int line = text.Substring(0, cursor).Split('\r').Length - 1;
			int col = cursor - text.Substring(0, cursor).LastIndexOf('\r') - 1;
			if (value == "LEFT") cursor = Math.Max(0, cursor - 1);
			else if (value == "RIGHT") cursor = Math.Min(text.Length, cursor + 1);
			else if (value == "UP" || value == "DOWN")
			{
				int to = line + (value == "UP" ? -1 : 1);
				if (to >= 0 && to < lines.Length)
				{
					int start = 0;
					for (int i = 0; i < to; i++) start += lines[i].Length + 1;
					cursor = start + Math.Min(col, lines[to].Length);
				}
			}
			else if (value == "COPY" || value == "CUT")
			{
				if (!selected) return Draw();
				Clipboard.SetText(text.Substring(a, b - a));
				if (value == "CUT") { text = text.Remove(a, b - a); cursor = a; }
			}
			else if (value == "BACK" || value == "DELETE")
			{
				if (selected) { text = text.Remove(a, b - a); cursor = a; }
				else if (value == "BACK" && cursor > 0) text = text.Remove(--cursor, 1);
				else if (value == "DELETE" && cursor < text.Length) text = text.Remove(cursor, 1);
			}
			else if (value != "UNDO" && value != "REDO")
			{
				// Набранный или вставленный текст на место выделения
				string ins = value.Replace("\r\n", "\r").Replace('\n', '\r');
				if (selected) { text = text.Remove(a, b - a); cursor = a; }
				text = text.Insert(cursor, ins);
				cursor += ins.Length;
			}
			if (value != "COPY") anchor = -1;
			return Draw();
		}
		/// <summary>
		/// Позиция символа под точкой
		/// </summary>
		private int Place(int x, int y)
		{
			Graphics g = Graphics.FromImage(new Bitmap(1, 1));
			Font font = new Font("Courier New", FontHeight, FontStyle.Regular);
			string[] lines = text.Split('\r');
			int h = (int)Math.Ceiling(font.GetHeight(g));
			int line = Math.Max(0, Math.Min(lines.Length - 1, y / h)), start = 0;
			for (int i = 0; i < line; i++) start += lines[i].Length + 1;
			// Первый символ, середина которого правее точки (ширина начала строки растёт с длиной)
			int col = 0, hi = lines[line].Length;
			while (col < hi)
			{
				int m = (col + hi) / 2;
				float mid = (Width(g, font, lines[line].Substring(0, m)) + Width(g, font, lines[line].Substring(0, m + 1))) / 2;
				if (mid < x) col = m + 1;
				else hi = m;
			}
			return start + col;
		}
		private float Width(Graphics g, Font font, string s)
		{
			return s == "" ? 0 : g.MeasureString(s, font, int.MaxValue, format).Width;
		}
		/// <summary>
		/// Рисует текст построчно шрифтом Courier New с выделением и курсором
		/// </summary>
		private EndVision Draw()
		{
			Graphics g = Graphics.FromImage(new Bitmap(1, 1));
			Font font = new Font("Courier New", FontHeight, FontStyle.Regular);
			string[] lines = text.Split('\r');
			int h = (int)Math.Ceiling(font.GetHeight(g)), w = 4;
			foreach (string l in lines) w = Math.Max(w, (int)Width(g, font, l) + 3);
			Bitmap page = new Bitmap(w, h * lines.Length);
			g = Graphics.FromImage(page);
			g.FillRectangle(new SolidBrush(clr[2]), 0, 0, page.Width, page.Height);
			int a = Math.Min(cursor, anchor < 0 ? cursor : anchor), b = Math.Max(cursor, anchor), start = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				// Строка в три куска: до выделения, выделенный, после
				int sa = Math.Max(0, Math.Min(lines[i].Length, a - start)), sb = Math.Max(sa, Math.Min(lines[i].Length, b - start));
				if (anchor < 0) sa = sb = lines[i].Length;
				float x1 = Width(g, font, lines[i].Substring(0, sa)), x2 = Width(g, font, lines[i].Substring(0, sb));
				g.FillRectangle(new SolidBrush(clr[3]), x1, i * h, x2 - x1, h);
				g.DrawString(lines[i].Substring(0, sa), font, new SolidBrush(clr[0]), 0, i * h, format);
				g.DrawString(lines[i].Substring(sa, sb - sa), font, new SolidBrush(clr[1]), x1, i * h, format);
				g.DrawString(lines[i].Substring(sb), font, new SolidBrush(clr[0]), x2, i * h, format);
				if (cursor >= start && cursor <= start + lines[i].Length)
				{
					int x = (int)Width(g, font, lines[i].Substring(0, cursor - start));
					g.DrawLine(new Pen(clr[0]), x, i * h + 1, x, i * h + h - 2);
				}
				start += lines[i].Length + 1;
			}
			return new EndVision(page, text);
		}
	}
}
