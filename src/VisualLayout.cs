using System;
using System.Drawing;

namespace BelreRex
{
	public partial class Visual
	{
		/// <summary>
		/// Номера конструкций в CanvasControl.Type
		/// </summary>
		protected enum Type
		{
			Integral = 0, Line = 1, Derivative = 26, Ln = 28, Root = 29, Abs = 31, Par = 32, Type = 35,
			Arg = 37, Mod = 38, Alg = 39, Matrix = 40, Table = 41, Sum = 44, Prod = 53, Differential = 54
		}
		/// <summary>
		/// Элемент стака: знак, его номер, тип и число операндов
		/// </summary>
		protected class Stack
		{
			public string equ;
			public int num;
			public EquType type;
			public int rev;

			public Stack(string equ, int num, EquType type, int rev)
			{
				this.equ = equ;
				this.num = num;
				this.type = type;
				this.rev = rev;
			}
		}
		/// <summary>
		/// Пара скобок последней закрытой группы: открывающая (или имя функции перед ней) и закрывающая
		/// </summary>
		private int pairOpen = -1, pairClose = -1;
		/// <summary>
		/// Раскладка элемента: берёт с вершины finish куски, которые охватывает знак или функция,
		/// расставляет их и передаёт в DrawWizard, который рисует и собирает их в один кусок.
		/// </summary>
		private void NewVis(EquImage value, int num)
		{
			string s= value.equ;
			// Скобка после имени функции ничего не рисует: аргументы остаются отдельными кусками
			bool fn= stackNum > 0 && stack[stackNum-1].type == EquType.Function;
			if(s == "{" || s == "(")
			{
				// this.i - закрывающая скобка, которая выталкивает открывающую
				pairOpen= fn? stack[stackNum-1].num : num; pairClose= i;
				if(s == "{" || fn) { Mark(s, num); return; }
			}
			if(s == "}" || s == ")") { Mark(s, num); return; }
			SizeF name= g.MeasureString(s, font);
			int n= (value.type == EquType.Operator)? ((s == "!")? 1 : 2) : value.rev;
			// Кусков графика 9, из них рисуются первые пять
			bool line= s == CanvasControl.Type[(int)Type.Line] && value.rev == 9;
			VisEqu[] p= new VisEqu[n];
			for(int k= 0; k < n; k++) p[k]= finish[finishNum-n+k];
			Point[] pt= new Point[line? 5 : n];
			int w= 0, h= 0, center, open= -1, close= -1, layer= 0;
			string elements= "";
			for(int k= 0; k < n; k++) { elements+= p[k].els; layer= Math.Max(layer, p[k].layer+ 1); }
			elements+= num+ "_";
			if(value.type != EquType.Operator && equ[num+1] != null) { open= num; close= equ[num+1].close; }
			if(s == "/")
			{
				// Числитель над знаменателем, черта на высоте числителя длиной maxC
				int wd= Math.Max(p[0].bmp.Width, p[1].bmp.Width);
				pt[0]= new Point(3+ (wd- p[0].bmp.Width)/2, 0);
				pt[1]= new Point(3+ (wd- p[1].bmp.Width)/2, p[0].bmp.Height+ 2);
				maxC= wd+ 2; w= wd+ 5; h= pt[1].Y+ p[1].bmp.Height; center= p[0].bmp.Height;
			}
			else if(s == "^")
			{
				// Показатель поднят рядом с основанием
				pt[0]= new Point(0, Math.Max(0, p[1].bmp.Height- p[0].center));
				pt[1]= new Point(p[0].bmp.Width, 0);
				w= pt[1].X+ p[1].bmp.Width; h= Math.Max(pt[0].Y+ p[0].bmp.Height, p[1].bmp.Height);
				center= maxC= pt[0].Y+ p[0].center;
			}
			else if(s == "!")
			{
				pt[0]= new Point(0, 0);
				w= p[0].bmp.Width- 2+ (int)name.Width; h= p[0].bmp.Height; center= maxC= p[0].center;
			}
			else if(value.type == EquType.Operator)
			{
				// Знак между кусками по линии центров; знак унарного минуса (слева "@") с 1 по 7,
				// а сам "@" не показывается
				int gap= (s == "*")? 3 : (s == "†" || s == "$")? 8 : (s == ":" || s == "—")? 11 : 9;
				center= maxC= Math.Max(p[0].center, p[1].center);
				bool unary= p[0].equ == "@" && (s == "+" || s == "-" || s == "±" || s == "%");
				pt[0]= unary? new Point(-p[0].bmp.Width- 10, 0) : new Point(0, maxC- p[0].center);
				pt[1]= new Point(unary? 9 : p[0].bmp.Width+ gap, maxC- p[1].center);
				w= pt[1].X+ p[1].bmp.Width;
				h= Math.Max(unary? 0 : pt[0].Y+ p[0].bmp.Height, pt[1].Y+ p[1].bmp.Height);
			}
			else if(s == "(")
			{
				// Скобки вокруг всей страницы
				pt[0]= new Point(6, 1);
				w= p[0].bmp.Width+ 11; h= p[0].bmp.Height+ 2; center= maxC= 1+ p[0].center;
				open= num; close= i;
			}
			else if(s == CanvasControl.Type[(int)Type.Integral] && n == 2)
			{
				// d/dx слева, выражение справа
				SizeF d= g.MeasureString("d", font);
				maxC= Math.Max((int)d.Height, p[0].center);
				int fr= (int)d.Width+ p[1].bmp.Width+ 2;
				pt[1]= new Point(2+ (int)d.Width, maxC+ 2);
				pt[0]= new Point(fr+ 4, maxC- p[0].center);
				w= pt[0].X+ p[0].bmp.Width+ 2;
				h= Math.Max(maxC+ 2+ Math.Max((int)d.Height, p[1].bmp.Height), pt[0].Y+ p[0].bmp.Height);
				center= maxC;
			}
			else if(s == CanvasControl.Type[(int)Type.Root] && n == 2)
			{
				// Показатель корня над крючком знака
				h= Math.Max(p[0].bmp.Height+ 2, p[1].bmp.Height+ p[0].bmp.Height/2+ 1);
				pt[1]= new Point(0, 0);
				pt[0]= new Point(p[1].bmp.Width+ 6, h- p[0].bmp.Height);
				w= pt[0].X+ p[0].bmp.Width+ 3; center= maxC= pt[0].Y+ p[0].center;
			}
			else if((s == CanvasControl.Type[(int)Type.Matrix] || s == CanvasControl.Type[(int)Type.Table]) && n >= 3)
			{
				// Сетка ячеек (строки x столбцы - два последних аргумента, они не показываются);
				// у системы - один столбец за скобкой
				bool mat= s == CanvasControl.Type[(int)Type.Matrix];
				int cells= n- 2, cols= 1;
				if(mat && (!int.TryParse(p[n-1].equ, out cols) || cols < 1 || cols > cells)) cols= cells;
				int rows= (cells+ cols- 1)/ cols;
				int[] cw= new int[cols], rc= new int[rows], rh= new int[rows];
				for(int k= 0; k < cells; k++)
				{
					cw[k%cols]= Math.Max(cw[k%cols], p[k].bmp.Width);
					rc[k/cols]= Math.Max(rc[k/cols], p[k].center);
				}
				for(int k= 0; k < cells; k++)
					rh[k/cols]= Math.Max(rh[k/cols], rc[k/cols]- p[k].center+ p[k].bmp.Height);
				int[] xs= new int[cols], ys= new int[rows];
				xs[0]= mat? 6 : 9; ys[0]= 1;
				for(int k= 1; k < cols; k++) xs[k]= xs[k-1]+ cw[k-1]+ 6;
				for(int k= 1; k < rows; k++) ys[k]= ys[k-1]+ rh[k-1]+ 2;
				for(int k= 0; k < cells; k++)
					pt[k]= new Point(xs[k%cols]+ (mat? (cw[k%cols]- p[k].bmp.Width)/2 : 0), ys[k/cols]+ rc[k/cols]- p[k].center);
				for(int k= cells; k < n; k++) { pt[k]= new Point(-10000, 0); Hide(p[k]); }
				w= xs[cols-1]+ cw[cols-1]+ 6; h= ys[rows-1]+ rh[rows-1]+ 2; center= maxC= h/2;
			}
			else if(s == CanvasControl.Type[(int)Type.Ln] && n == 1)
			{
				// Под знаком квадратного корня
				pt[0]= new Point(10, 3);
				w= p[0].bmp.Width+ 13; h= p[0].bmp.Height+ 4; center= maxC= 3+ p[0].center;
			}
			else if(line)
			{
				// Кривая W x H в рамке (1,1); пределы y справа, пределы x под рамкой, функция ниже
				int pw= Convert.ToInt16(p[5].equ), ph= Convert.ToInt16(p[6].equ);
				pt[4]= new Point(pw+ 6, 1);
				pt[3]= new Point(pw+ 6, Math.Max(pt[4].Y+ p[4].bmp.Height, ph+ 1- p[3].bmp.Height));
				pt[1]= new Point(1, ph+ 3);
				pt[2]= new Point(Math.Max(pw+ 3- p[2].bmp.Width, p[1].bmp.Width+ 6), ph+ 3);
				pt[0]= new Point(1, ph+ 5+ Math.Max(p[1].bmp.Height, p[2].bmp.Height));
				for(int k= 5; k < 9; k++) Hide(p[k]);
				w= Math.Max(pw+ 6+ Math.Max(p[3].bmp.Width, p[4].bmp.Width), Math.Max(pt[0].X+ p[0].bmp.Width, pt[2].X+ p[2].bmp.Width))+ 1;
				h= Math.Max(pt[0].Y+ p[0].bmp.Height, pt[3].Y+ p[3].bmp.Height)+ 1; center= maxC= h/2;
			}
			else if(s == CanvasControl.Type[(int)Type.Derivative] && n == 2)
			{
				// Основание логарифма - индексом после имени, аргумент в скобках
				int need1= (int)name.Width+ p[1].bmp.Width;
				pt[0]= new Point(need1+ 6, 1);
				center= maxC= 1+ p[0].center;
				pt[1]= new Point((int)name.Width, center);
				w= pt[0].X+ p[0].bmp.Width+ 5; h= Math.Max(p[0].bmp.Height+ 2, center+ p[1].bmp.Height);
			}
			else if((s == CanvasControl.Type[(int)Type.Sum] || s == CanvasControl.Type[(int)Type.Prod]
					|| s == CanvasControl.Type[(int)Type.Differential]) && n == 4)
			{
				// Знак с верхним пределом над ним и нижним под ним, функция справа;
				// у интеграла после функции "d" и переменная, у суммы и произведения снизу "i=a"
				bool intg= s == CanvasControl.Type[(int)Type.Sum];
				SizeF eq= g.MeasureString(intg? "d" : "=", font);
				int row= intg? p[2].bmp.Width : p[1].bmp.Width+ (int)eq.Width+ p[2].bmp.Width;
				int mid= Math.Max(p[3].bmp.Width, row)/2, sign= intg? 25 : 22;
				int top= Math.Max(0, p[0].center- p[3].bmp.Height- sign/2);
				int glob= top+ p[3].bmp.Height;
				center= maxC= glob+ sign/2;
				pt[3]= new Point(mid- p[3].bmp.Width/2, top);
				pt[0]= new Point(2*mid+ (intg? 8 : 12), center- p[0].center);
				if(intg)
				{
					pt[2]= new Point(mid- p[2].bmp.Width/2, glob+ sign+ 2);
					pt[1]= new Point(pt[0].X+ p[0].bmp.Width+ (int)eq.Width+ 1, center- p[1].center);
				}
				else
				{
					int rc= Math.Max(p[1].center, p[2].center);
					pt[1]= new Point(mid- row/2, glob+ sign+ 2+ rc- p[1].center);
					pt[2]= new Point(pt[1].X+ p[1].bmp.Width+ (int)eq.Width, glob+ sign+ 2+ rc- p[2].center);
				}
				for(int k= 0; k < 4; k++)
				{
					w= Math.Max(w, pt[k].X+ p[k].bmp.Width+ 2);
					h= Math.Max(h, pt[k].Y+ p[k].bmp.Height);
				}
			}
			else if(s == CanvasControl.Type[(int)Type.Type] && n == 1)
			{
				// Буква T справа сверху
				SizeF t= g.MeasureString("T", font);
				pt[0]= new Point(0, (int)t.Height/2);
				w= p[0].bmp.Width+ (int)t.Width; h= Math.Max((int)t.Height, pt[0].Y+ p[0].bmp.Height);
				center= maxC= pt[0].Y+ p[0].center;
			}
			else if((s == CanvasControl.Type[(int)Type.Arg] || s == CanvasControl.Type[(int)Type.Mod]
					|| s == CanvasControl.Type[(int)Type.Alg]) && n == 3)
			{
				// M или A с двумя индексами, матрица в скобках
				int m= (int)g.MeasureString("M", font).Width;
				int need1= m+ p[2].bmp.Width+ p[1].bmp.Width+ 1;
				pt[0]= new Point(need1+ 6, 1);
				center= maxC= 1+ p[0].center;
				pt[1]= new Point(m, center);
				pt[2]= new Point(m+ p[1].bmp.Width+ 1, center);
				w= pt[0].X+ p[0].bmp.Width+ 5;
				h= Math.Max(p[0].bmp.Height+ 2, center+ Math.Max(p[1].bmp.Height, p[2].bmp.Height));
			}
			else if((s == CanvasControl.Type[(int)Type.Par] || s == CanvasControl.Type[(int)Type.Abs]) && n == 1)
			{
				// Между чертами
				pt[0]= new Point(5, 1);
				w= p[0].bmp.Width+ 8; h= p[0].bmp.Height+ 2; center= maxC= 1+ p[0].center;
			}
			else
			{
				// Имя, затем аргументы в скобках через разделитель; open - число аргументов
				int sep= (int)g.MeasureString(";", font).Width, x= (int)name.Width+ 6;
				maxC= (int)name.Height/2;
				for(int k= 0; k < n; k++) maxC= Math.Max(maxC, p[k].center+ 1);
				for(int k= 0; k < n; k++)
				{
					pt[k]= new Point(x, maxC- p[k].center);
					x+= p[k].bmp.Width+ sep;
					h= Math.Max(h, pt[k].Y+ p[k].bmp.Height+ 2);
				}
				w= x- sep+ 6; h= Math.Max(h, (int)name.Height+ 2); center= maxC; open= n;
			}
			DrawWizard(Math.Max(w, 1), Math.Max(h, 1), pt, maxC, value, num, center, true, open, close, elements, layer);
		}
		/// <summary>
		/// Скобка ничего не рисует: хранит пару, которую расширяет выделение
		/// </summary>
		private void Mark(string s, int num)
		{
			equ[num]= new MemEqu(s, 0, 0, 0, 0, num, num+ "_", EquType.Bracket, num+ "_", false, null, null,
				pairOpen, pairClose, 0, false, 0);
		}
		/// <summary>
		/// Не показываемые куски (размеры матрицы, графика) не ловят мышь
		/// </summary>
		private void Hide(VisEqu piece)
		{
			string[] split= piece.els.Split('_');
			for(int k= 0; k < split.Length- 1; k++)
				equ[Convert.ToInt16(split[k])].visible= false;
		}
	}
}
