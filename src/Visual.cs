/*
 * Turns an equation string into one composed bitmap and maps mouse input back onto its tokens.
 * Action splits the text into tokens with StringModifier, then runs an operator-precedence pass in
 * which Sort renders operands into finish through FinVis and hands popped operators and functions
 * to NewVis. DrawWizard merges the most recent finished pictures into one and shifts the positions
 * recorded in equ. The arrays equation, equ, finish, stack and image, the cursor (watch) and the
 * selection (sel) are shared state rebuilt on every Action call, so Click, Drag and DotChoice work
 * on the layout left by the last Action.
 */
using System;
using System.Drawing;
using System.Collections;
namespace BelreRex
{
	/// <summary>
	/// Summary description for Visual.
	/// </summary>
	public partial class Visual
	{
		/// <summary>
		/// Массив картинок
		/// </summary>
		protected EquImage[] image = null;
		/// <summary>
		/// The getter returns a new array of the non-null recorded images in their stored order,
		/// leaving out brace and parenthesis tokens; the setter replaces the stored array as given.
		/// </summary>
		public EquImage[] img
		{
			get
			{
				if(this.image==null)
					return null;
				else
				{
					// Two passes: the first counts the kept entries so the result can be sized
					// exactly, the second copies them and stops as soon as j reaches that count.
					int i=0,j= 0,n=0;
					for(; i<image.Length; i++)
						if(image[i]!=null && image[i].equ!="{" && image[i].equ!="}"
							&& image[i].equ!="(" && image[i].equ!=")")
							n++;
					EquImage[] y= new EquImage[n];
					i=0;
					for(; j<n; i++)
						if(image[i]!=null && image[i].equ!="{" && image[i].equ!="}"
							&& image[i].equ!="(" && image[i].equ!=")")
							y[j++]= image[i];
					return y;
				}
			}
			set
			{
				this.image= value;
			}
		}
		/// <summary>
		/// Number of slots of image filled so far; each Action call resets it to 0.
		/// </summary>
		public int imageNum = 0;
		/// <summary>
		/// Position limit for recording tokens into image: it starts at equation.Length and drops
		/// to the position of each '=' or '—' met in the Action loop.
		/// </summary>
		protected int imageNeed = 0;
		/// <summary>
		/// The Equation
		/// </summary>
		protected MemEqu[] equ;
		/// <summary>
		/// The Equation
		/// </summary>
		public string[] equation;
		/// <summary>
		/// Token class for each entry of equation, filled by the Action loop and read by Sort when
		/// pushing.
		/// </summary>
		private EquType[] eType;
		/// <summary>
		/// Stack
		/// </summary>
		protected Stack[] stack;
		/// <summary>
		/// The Finish EquList
		/// </summary>
		protected VisEqu[] finish = null;

		/// <summary>
		/// Кол-во элементов в стакке
		/// </summary>
		protected int stackNum= 0;
		/// <summary>
		/// Кол-во ед. в финальном списке
		/// </summary>
		protected int finishNum= 0;

		/// <summary>
		/// Значение сравнения
		/// </summary>
		protected int	prior = 0;
		/// <summary>
		/// Значение счетчика
		/// </summary>
		protected int	i = 0;
		/// <summary>
		/// Максимальное центрированное значение в списке
		/// </summary>
		protected int maxC= 0;
		/// <summary>
		/// Позиция курсора по осям.
		/// </summary>
		protected int	X = 0, Y = 0;
		/// <summary>
		/// Graphics of the bitmap being drawn; FinVis and DrawWizard dispose it before taking a new
		/// one, and MousePlace measures text with whatever one is current.
		/// </summary>
		protected System.Drawing.Graphics g;
		/// <summary>
		/// pen[0] draws in clr[0] and pen[1] in clr[1]; index 1 is used for selected items.
		/// </summary>
		protected System.Drawing.Pen[] pen= null;
		/// <summary>
		/// Brush order is clr[0], clr[2], clr[3], clr[1]: text, background, selected background,
		/// selected text.
		/// </summary>
		protected System.Drawing.Brush[] brush= null;
		/// <summary>
		/// The bitmap drawn last; DrawWizard stores it into the composite finish slot.
		/// </summary>
		protected System.Drawing.Bitmap page;
		/// <summary>
		/// Для определения перетаскивания (перетаскивается, нет)
		/// </summary>
		protected bool drag = false;
		/// <summary>
		/// Положение курсора от строки и до позиции буквы. Для Undo и выделения
		/// </summary>
		protected int[] watch = new int[2];
		/// <summary>
		/// Позиция выделенной части
		/// </summary>
		protected int[] sel = new int[2] { -1, -1 };
		/// <summary>
		/// Введенное выражение. Может не обновляться на клиентской стороне!!!
		/// </summary>
		public string	strng	= "";
		/// <summary>
		/// Выделенные элементы
		/// </summary>
		protected string select = "";
		/// <summary>
		/// to lokk
		/// </summary>
		protected string inside = "";
		/// <summary>
		/// Цвета
		/// </summary>
		public System.Drawing.Color[] clr = new System.Drawing.Color[4] {
			System.Drawing.SystemColors.WindowText,
			System.Drawing.SystemColors.HighlightText,
			System.Drawing.SystemColors.Window,
			System.Drawing.SystemColors.Highlight
		};
		/// <summary>
		/// Размер шрифта
		/// </summary>
		public int FontHeight= 10;
		/// <summary>
		/// Шрифт
		/// </summary>
		protected System.Drawing.Font font = new System.Drawing.Font("Courier New", 10, System.Drawing.FontStyle.Regular);
		/// <summary>
		/// Для повтора используется или нет
		/// </summary>
		protected bool undo = false;
		/// <summary>
		/// Undo-/redo-хранилище
		/// </summary>
		protected Undos[] undoredo = new Undos[1000];
		/// <summary>
		/// Положение курсора по хранилищу
		/// </summary>
		protected int ur = 0;
		/// <summary>
		/// Положение на подвижном конце по хранилищу
		/// </summary>
		protected int ur2 = 0;
		/// <summary>
		/// Последний элемент создания для таблиц, матриц
		/// </summary>
		protected int rk1 = 0;
		/// <summary>
		/// Последний элемент создания для таблиц, матриц
		/// </summary>
		protected int rk2 = 0;
		/// <summary>
		/// Стак для определения элемента в функции
		/// </summary>
		private System.Collections.Stack stk= new System.Collections.Stack();
		/// <summary>
		/// Возможность нарисовать функцию пиксельной кривой
		/// </summary>
		private bool can= false;

		public Visual() {}
		/// <summary>
		/// Сохранение операции для возврата
		/// </summary>
		private void UndoRedo()
		{
			// A snapshot is added only when undo is false and strng differs from the previous
			// snapshot, so repeated calls with unchanged text add nothing. When ur reaches the end
			// of the 1000-slot array, ur and ur2 both go back to 0 and old entries are overwritten
			// from the start; setting ur2 to ur makes the newest snapshot the end of the redo
			// range.
			if(!undo)
				if(!(ur-1>=0 && undoredo[ur-1]!=null && undoredo[ur-1].equ==strng))
			{
				if(ur >= undoredo.Length)
					ur= ur2= 0;
				// A new int array is stored, so later moves of watch do not change the saved
				// cursor.
				undoredo[ur]= new Undos(strng, new int[2] { watch[0], watch[1] });
				ur++;
				ur2= ur;
				undo= false;
			}
		}
		/// <summary>
		/// Процесс, отвечающий за растягивание матриц таблиц и тд
		/// </summary>
		public EndVision Drag(string str, int x, int y)
		{
			// Acts only while the cursor is on an existing element and the mouse is more than 2
			// pixels from the point stored by Click, so jitter after a click neither resizes nor
			// selects; in all other cases null is returned.
			if(watch[0] < equation.Length && watch[0]!=-1)
				if(x < X -2 || x > X + 2 || y < Y -2 || y > Y + 2)
			{
				// inside is set by Click only when the press hit the corner handle of a matrix,
				// table or line element, and in that case the drag resizes it.
				if(inside == CanvasControl.Type[(int)Type.Matrix])
				{
					// Rows come from 14-pixel steps below the element's corner and columns from
					// 10-pixel steps to its right, at least 1 of each; for example 41 pixels down
					// and 25 right give (1+41)/14 = 3 rows and (5+25)/10 = 3 columns.
					int rk1 = (1+ y- equ[watch[0]].absY)/14, rk2= (5+ x- equ[watch[0]].absX)/10;
					if(rk1 < 1) rk1 = 1; if(rk2 < 1) rk2 = 1;
					// An unchanged size returns the last bitmap without rebuilding.
					if(this.rk1 == rk1 && this.rk2 == rk2)
						return new EndVision(finish[0].bmp, this.strng);
					// The inserted text is the matrix name followed by rk1*rk2 placeholder cells
					// '#;' and then the row and column counts; it goes to Action as the insert
					// value.
					this.rk1 = rk1; this.rk2 = rk2; drag = true; string s = CanvasControl.Type[(int)Type.Matrix]+ "{";
					for(int i=0; i<rk2; i++)
						for(int j=0; j<rk1; j++) s+= "#;";
					s+= rk1+ ";"+ rk2+ "}";
					return Action(str, s);
				}
				else if(inside == CanvasControl.Type[(int)Type.Table])
				{
					// A table has a single column: the row count uses the same 14-pixel step, and
					// the text ends with that count and 1.
					int rk1 = (1+ y- equ[watch[0]].absY)/14;
					if(rk1 < 1) rk1 = 1;
					if(this.rk1 == rk1)
						return new EndVision(finish[0].bmp, this.strng);
					this.rk1 = rk1; drag = true; string s= CanvasControl.Type[(int)Type.Table]+ "{";
					for(int i=0; i<rk1; i++)
						s+= "#;";
					s+= rk1+ ";1}";
					return Action(str, s);
				}
				else if(inside == CanvasControl.Type[(int)Type.Line])
				{
					// The line element's size is counted in 9-pixel steps with a minimum of 7 each
					// way, so it is at least 63 pixels wide and high.
					int rk1 = (y- equ[watch[0]].absY)/9;
					int rk2 = (x- equ[watch[0]].absX)/9;
					if(rk1 < 7) rk1 = 7; if(rk2 < 7) rk2 = 7;
					if(this.rk1 == rk1 && this.rk2 == rk2)
						return new EndVision(finish[0].bmp, this.strng);
					this.rk1 = rk1; this.rk2 = rk2; drag = true;
					string s= "";
					// All but the last four ';'-separated fields of strng are kept, and new width,
					// height and a fixed 0;1} tail are appended; with rk2 = 10 and rk1 = 8 the
					// tail is 90;72;0;1}.
					string[] ss= strng.Split(';');
					for(int i=0; i<ss.Length-4; i++)
						s+= ss[i]+ ";";
					return Action(str,	s+ Convert.ToString(rk2*9)+ ";"+ 
										Convert.ToString(rk1*9)+ ";0;1}");
				}
				// процесс выделения нескольких элементов через курсор
				select= "_"+ equ[watch[0]].top;
				// The loop below reads pieces 1 to Length-2 of select split on '_', so select
				// holds a leading '_' and then '_'-terminated numbers for the cursor element and
				// the element under the mouse; their minimum and maximum become the range.
				int to= MousePlace(x, y)[0];
				int[] con= new int[2] { -1, -1 };
				if(to != -1)
					select+= equ[to].top;
				string[] syn= select.Split('_');
				for(int i=1; i<syn.Length-1; i++)
				{
					if(con[0] == -1 || Convert.ToInt16(syn[i]) < con[0])
						con[0]= Convert.ToInt16(syn[i]);
					if(con[1] == -1 || Convert.ToInt16(syn[i]) > con[1])
						con[1]= Convert.ToInt16(syn[i]);
				}
				// An unchanged range returns the last bitmap without rebuilding.
				if(this.sel[0] == con[0] && this.sel[1] == con[1])
					return new EndVision(finish[0].bmp, this.strng);
				// Any element in the range that belongs to a bracketed group (open > -1) stretches
				// the range to that group's open and close indices, so a selection does not cut a
				// group in half.
				for(int i=con[0]; i<=con[1]; i++)
					if(equ[i] != null && equ[i].open > -1)
					{
						if(equ[i].open < con[0])
							con[0] = equ[i].open;
						if(equ[i].close > con[1])
							con[1] = equ[i].close;
					}
				// Расширение выделенных элементов для многочленной функции
				int qq= 1;
				// The range grows left over adjacent operand entries. A '/' or '^' on either side
				// moves the bound to the open or close index of the entry two places away, so a
				// fraction or power is taken whole. The operand step then runs once more.
				while(con[0]-qq>=0
					&& equ[con[0]-qq]!=null && equ[con[0]-qq].type==EquType.Operand)
						con[0]--;
				while(con[0]-1>=0
					&& equ[con[0]-1]!=null && (equ[con[0]-1].equ=="/" || equ[con[0]-1].equ=="^"))
						con[0]= equ[con[0]- 2].open;
				while(con[1]+1<equation.Length
					&& equ[con[1]+1]!=null && (equ[con[1]+1].equ=="/" || equ[con[1]+1].equ=="^"))
						con[1]= equ[con[1]+ 2].close;
				while(con[0]-qq>=0
					&& equ[con[0]-qq]!=null && equ[con[0]-qq].type==EquType.Operand)
						con[0]--;
				// Storing the range in sel and rebuilding with no insert redraws the selected
				// tokens in the highlight colors.
				sel = con;
				return Action(str, "");
			}
			return null;
		}
		/// <summary>
		/// Поиск мыши в изображении
		/// </summary>
		/// <param name="x">Положение мыши по х</param>
		/// <param name="y">Положение мыши по у</param>
		/// <returns>Номер элемента; позицию курсора</returns>
		private int[] MousePlace(int x, int y)
		{
			// mou holds the element index, -1 when nothing is hit, and the character index within
			// that element.
			int[] mou = new int[2] {-1, 0};
			// Braces and invisible entries are skipped, and the box test is strict on every edge.
			// When several boxes contain the point, the one with the lower layer wins; composites
			// get a layer above their parts, so the most deeply nested element is chosen.
			for(int i=0; i<equ.Length; i++)
				if(equ[i]!=null && equ[i].equ!="{" && equ[i].equ!="}"
					&& equ[i].absX<x && equ[i].absX+equ[i].width>x
						&& equ[i].absY<y && equ[i].absY+equ[i].height>y
							&& equ[i].visible)
								if(mou[0] == -1 || (mou[0]!=-1 && equ[mou[0]].layer>equ[i].layer))
			{
				mou[0]= equ[i].num;
				int intx = 0;
				string text= "";
				bool brk= false;
				intx = 0;
				// The prefix grows one character at a time. A hit is when x lies within half a
				// character of the prefix's right edge, shifted left by 2 and by sin: a prefix 24
				// wide with an 8-wide character matches x from absX+18-sin to absX+26-sin.
				for(; intx < equ[i].equ.Length; intx++)
				{
					text+= equ[i].equ[intx];
					float len= g.MeasureString(text, font).Width;
					float len1= g.MeasureString(text[intx].ToString(), font).Width/2;
					// Для mono шрифтов
					if(equ[i].mono) { len= equ[i].width; len1= equ[i].width/2; }
					// Если мышь внутри
					if(x > equ[i].absX+len- len1 -2 - equ[i].sin
							&& x < equ[i].absX+len+ len1 -2 - equ[i].sin)
					{
						mou[1] = intx; brk = true;
						break;
					}
				}
				// No character matched, so -1 is returned, which FinVis and DrawWizard draw as a
				// caret at the element's left edge.
				if(!brk) mou[1] = -1;
			}
			return new int[2] { mou[0], mou[1] };
		}
		/// <summary>
		/// Clears selection and drag state and stores the press point that Drag measures its
		/// 2-pixel threshold from.
		/// </summary>
		public System.Drawing.Bitmap Click(string str, int x, int y)
		{
			sel[0]= sel[1]= -1;
			select = "";
			X= x; Y= y; drag= false; inside= "";
			// A press inside the 6-pixel square at the bottom-right of a matrix, table or line
			// element under the cursor grabs the resize handle drawn there: inside records the
			// type and the cursor stays put, so the next Drag resizes.
			if(watch[0] < equation.Length && watch[0] != -1)
			{
				int netx= equ[watch[0]].absX+equ[watch[0]].width;
				int nety= equ[watch[0]].absY+equ[watch[0]].height;
				if((equ[watch[0]].equ == CanvasControl.Type[(int)Type.Matrix]
					|| equ[watch[0]].equ == CanvasControl.Type[(int)Type.Table]
					|| equ[watch[0]].equ == CanvasControl.Type[(int)Type.Line])
					&& x >= netx - 6 && x <= netx
					&& y >= nety - 6 && y <= nety)
				{
					inside = equ[watch[0]].equ;
					return Action(str, "").bmp;
				}
			}
			// Otherwise the cursor moves to the element and character under the mouse, or to -1
			// when nothing is hit, and the whole expression is redrawn.
			watch = MousePlace(x, y);
			return Action(str, "").bmp;
		}
		/// <summary>
		/// Выделенные элементы
		/// </summary>
		public string DotChoice()
		{
			// Joins the tokens from sel[0] through sel[1] without separators; the result is empty
			// when nothing is selected, and the loop stops at the end of equation if the range
			// runs past it.
			string fin= "";
			if(sel[0] != -1 && sel[1] != -1)
				for(int i= sel[0]; i <= sel[1]; i++)
					if(i < equation.Length)
						fin+= equation[i];
					else break;
			return fin;
		}
		/// <summary>
		/// Сортировка (order)
		/// </summary>
		private void Sort(int action)
		{
			// The priority table is built once and cached in Hashmap.classic_case; the end of this
			// method uses it to turn the symbol on top of the stack into prior.
			if(Hashmap.classic_case == null)
			{
				Hashtable act = new Hashtable(32, 0.5f);
				act.Add("(", 0); act.Add("{", 1); act.Add("=", 2); act.Add("—", 3); act.Add(":", 4); act.Add("%", 5);
				act.Add("±", 6); act.Add("$", 7); act.Add("+", 8); act.Add("-", 9); act.Add("*", 10); act.Add("†", 11);
				act.Add("/", 12); act.Add("^", 13); act.Add("!", 14);
				Hashmap.classic_case = act;
			}
			// Action 1 renders the current operand equation[i] into finish, 2 pushes the current
			// token, and 3 pops the top entry.
			switch (action)
			{
			case 1: // Finish
				// The operand is also recorded in image while its position is below imageNeed, so
				// only while no '=' or '—' has lowered the limit past it.
				finish[finishNum++] = new VisEqu(FinVis(equation[i]));
				// картинка
				if(imageNeed > i)
					image[imageNum++]= new EquImage(equation[i], EquType.Operand, 0);
				// -----------------
				break;
			case 2: // Stack
				// The last constructor argument is the argument count: 2 for operators, 1 for
				// everything else; a function's count is replaced when its bracket is popped.
				stack[stackNum++] = new Stack(equation[i], i, eType[i], (eType[i]==EquType.Operator)? 2 : 1);
				break;
			case 3: // Write
				// The popped token goes to NewVis with its type, count and position.
				stackNum--;
				// Popping a '(' or '{' directly above a function gives that function the count
				// kept on stk, which Action starts at 1 and raises on each ';': f{a;b;c} ends with
				// rev 3. Functions and operators whose position is below imageNeed are then
				// recorded in image, '!' with one argument and other operators with two.
				NewVis(new EquImage(stack[stackNum].equ, stack[stackNum].type, stack[stackNum].rev), stack[stackNum].num);
				// курсоровый режим и число аргументов
				if(stackNum>0 && stack[stackNum-1].type==EquType.Function)
					if(stack[stackNum].equ=="{" || stack[stackNum].equ=="(")
						stack[stackNum-1].rev= (int)(this.stk.Pop());
				// -----------------
				// картинка
				if(imageNeed > stack[stackNum].num)
					if(stack[stackNum].type==EquType.Function)
						image[imageNum++]= new EquImage(stack[stackNum].equ,
							stack[stackNum].type, stack[stackNum].rev);
					else if(stack[stackNum].type==EquType.Operator)
						image[imageNum++]= new EquImage(stack[stackNum].equ,
							stack[stackNum].type, (stack[stackNum].equ=="!")? 1 : 2);
				// -----------------
				break;
			}
			// prior is recomputed from the new top of the stack. It is 1 for brackets, '=', '—'
			// and ':'; 2 for '%', '±', '$', '+' and '-'; 3 for '*' and '†'; 4 for '/', '^' and
			// '!'; and 5 for any other symbol, such as a function name. It is 0 for an empty
			// stack.
			if(stackNum >= 1)
			{
				string pr= stack[stackNum-1].equ;
				switch ((int)(Hashmap.classic_case[pr] ?? 17))
				{
				case 0: case 1: case 2: case 3: case 4:
					prior = 1; break;
				case 5: case 6: case 7: case 8: case 9:
					prior = 2; break;
				case 10: case 11:
					prior = 3; break;
				case 12: case 13: case 14:
					prior = 4; break;
				default: prior= 5; break;
				}
			}
			else prior = 0;
		}
		/// <summary>
		/// В виде данного массива сразу будет отсылаться выражение (Может помочь клиенту)
		/// </summary>
		/// <param name="value">Входящее выражение</param>
		private string[] StringModifier(string value)
		{
			// converter is the current culture's decimal separator: Convert.ToString(0.5) gives
			// '0.5' or '0,5', and trimming the leading '0' and trailing '5' leaves '.' or ','.
			// Both '.' and ',' in the input are mapped to it.
			string converter= Convert.ToString(0.5).TrimStart(new char[] { '0' }).TrimEnd(new char[] { '5' });
			// The leading tab marks the start of the text so a sign there is recognised: a leading
			// '+' is dropped, and a leading '%', '±' or '-' gets an '@' in front. The same happens
			// after '=', '—', '(' and '{', and for '-' also after ';'. Operators, brackets and ';'
			// are then padded with spaces, runs of spaces shrink, leading '*' and '†' are trimmed,
			// and the text is split on spaces: '-a+b' gives '@', '-', 'a', '+', 'b'.
			string[] s= Convert.ToString("\t"+ value)	// Для правильной разбивки. Это строка должна быть первой, т.к.
					.Replace("\t+", "")				// она не определяет перенос строки (\n при расчетах таблиц)
					.Replace("\t%", "@%")	.Replace("\t±", "@±")	.Replace("\t-", "@-")
					.TrimStart(new char[] { '\t' })	.Replace("=-", "=@-")	.Replace("=%", "=@%")
					.Replace("=±", "=@±")			.Replace("=+", "=")		.Replace("—-", "—@-")	.Replace("—%", "—@%")
					.Replace("—±", "—@±")			.Replace("—+", "—")		.Replace("(-", "(@-")	.Replace("{-", "{@-")
					.Replace("(%", "(@%")			.Replace("(±", "(@±")	.Replace("(+", "(")		.Replace("{+", "{")
					.Replace("{%", "{@%")			.Replace("{±", "{@±")	.Replace(";-", ";@-")	.Replace(".", converter)
					.Replace(",", converter)		.Replace("=", " = ")	.Replace("—", " — ")	.Replace(":", " : ")
					.Replace("+", " + ")			.Replace("$", " $ ")	.Replace("%", " % ")	.Replace("±", " ± ")
					.Replace("-", " - ")			.Replace("*", " * ")	.Replace("†", " † ")	.Replace("/", " / ")
					.Replace("(", " ( ")			.Replace("{", " { ")	.Replace(")", " ) ")	.Replace("}", " } ")
					.Replace("!", " ! ")			.Replace("^", " ^ ")	.Replace(";", " ; ")	.Replace("   ", " ")
					.Replace("  ", " ")				.TrimStart(new char[] { ' ', '*' })	.TrimStart(new char[] { ' ', '†' })
					.TrimEnd(new char[] { ' ' })	.Split(new char[] { ' ' });
			return s;
		}
		/// <summary>
		/// Начальная инициализация 
		/// </summary>
		public EndVision Init(string str)
		{
			// Stores the text, sets cursor and selection to -1 and builds the picture; unlike a
			// plain Action call it drops the previous cursor.
			strng= str;
			this.watch = new int[2] { -1, -1 };
			this.sel = new int[2] { -1, -1 };
			return Action(strng, "");
		}
		/// <summary>
		/// Подготовка строки к последующей разбивке
		/// </summary>
		public EndVision Action(string str, string insert)
		{
			// Token codes for the pass below, built once and cached in Hashmap.classic_init.
			if(Hashmap.classic_init == null)
			{
				Hashtable act= new Hashtable(38, 0.5f);
				act.Add("/", 0); act.Add("^", 1); act.Add("!", 2); act.Add("*", 3);
				act.Add("†", 4); act.Add("%", 5); act.Add("±", 6); act.Add("$", 7);
				act.Add("+", 8); act.Add("-", 9); act.Add("=", 10); act.Add("—", 11);
				act.Add(":", 12); act.Add("(", 13); act.Add("{", 14); act.Add(")", 15);
				act.Add("}", 16); act.Add(";", 17);
				Hashmap.classic_init= act;
			}
			// Если "никакую базу" вводит пользователь, то делаем по умолчанию
			if(str == "") str= "#";
			// Для таблиц и матриц. К InsertManager делаем доступ только через этот метод,
			// существует два способа входа в этот метод, чтобы не заходить туда-сюда,
			// что-бы сделалось. Также здесь вызывается нормальный вход в Visual
			if(equ == null && insert != "_talvimex_")
				Action(str, "_talvimex_");
			// While equ is still null, a nested call with the marker value first runs a full pass
			// with no insert, so the layout arrays exist before InsertManager runs in the outer
			// pass; the marker itself then counts as an empty insert.
			if(insert == "_talvimex_")
				insert= "";
			// -------------Инициализация
			// The font, pens and brushes of the previous call are released before new ones are made.
			this.font.Dispose();
			if(this.pen != null) { foreach(Pen p in this.pen) p.Dispose(); foreach(Brush b in this.brush) b.Dispose(); }
			this.font = new System.Drawing.Font("Courier New", FontHeight, System.Drawing.FontStyle.Regular);
			this.pen= new System.Drawing.Pen[2] { new Pen(clr[0]), new Pen(clr[1]) };
			this.brush= new System.Drawing.Brush[4] {
				new System.Drawing.SolidBrush(clr[0]), new System.Drawing.SolidBrush(clr[2]),
				new System.Drawing.SolidBrush(clr[3]), new System.Drawing.SolidBrush(clr[1])
			};
			// Every counter is reset, so finish, stack and image are filled from index 0 on each
			// call.
			prior = 0; stackNum = 0; finishNum = 0; imageNum = 0; i = 0;
			// The arrays below are sized after InsertManager has run, from whatever equation holds
			// at that point; equ gets one extra slot because DrawWizard reads equ[num+1].
			equation= StringModifier(str);
			// Если нет вводимых знаков от пользователя, то предусматриваем это
			if(insert != "" || (str.StartsWith(CanvasControl.Type[(int)Type.Line])))
				if(!(insert == CanvasControl.Type[(int)Type.Line] && str != "#")) InsertManager(insert);
			// Для цвета курсора. Если на функциях, то будет цвет курсора,
			// иначе - выделение для функции
			this.eType= new EquType[equation.Length]; this.equ= new MemEqu[equation.Length+1];
			// --------------- Создание
			this.stack= new Stack[equation.Length];
			// finish has one slot per token; each DrawWizard call folds a group of slots into one.
			this.finish= new VisEqu[equation.Length];
			// Для грамотного создания картинок последующего импорта
			this.image= new EquImage[equation.Length];
			// imageNeed starts past the last token, so every token may be recorded until an '=' or
			// '—' lowers it.
			this.imageNeed= equation.Length;
			// Проверяет целый список равесий, выполняет сортировку
			for(i = 0; i < equation.Length; i++)
			{
				// Unknown symbols map to 18 and fall to the default branch. Before an operator is
				// pushed, entries with priority at least its own are popped, so equal priorities
				// group left to right: for a-b+c, '-' (2) is popped before '+' is pushed.
				switch ((int)(Hashmap.classic_init[equation[i]] ?? 18))
				{
				case 0: case 1: case 2:
					eType[i]= EquType.Operator; while(prior >= 4) Sort(3); Sort(2); break;
				case 3: case 4:
					eType[i]= EquType.Operator; while(prior >= 3) Sort(3); Sort(2); break;
				case 5: case 6: case 7: case 8: case 9:
					eType[i]= EquType.Operator; while(prior >= 2) Sort(3); Sort(2); break;
				case 10: case 11: case 12:
					// две пары для бесконечного ввода
					if(equation[i]=="=" || equation[i]=="—")
						imageNeed= i;
					eType[i]= EquType.Operator; while(prior >= 1) Sort(3); Sort(2); break;
				case 13: case 14:
					// Opening brackets are pushed without popping anything; their priority of 1
					// stops the pops triggered by operators inside them.
					eType[i]= EquType.Bracket; Sort(2); break;
				case 15: case 16:
					// A closing bracket pops down to the opening one and pops that too, then is
					// pushed and popped at once, so both brackets reach NewVis, the closing one
					// right after the opening one.
					eType[i]= EquType.Bracket; while(prior > 1) Sort(3); Sort(3); Sort(2); Sort(3); break;
				case 17:
					// ';' raises the argument count on top of stk and flushes the current argument
					// down to the enclosing bracket; the ';' itself is never pushed.
					stk.Push((int)(stk.Pop())+ 1); eType[i]= EquType.Other; while(prior > 1) Sort(3); break;
				default:
					// A symbol directly followed by '(' or '{' is a function name: a new argument
					// counter of 1 goes onto stk, pending function names are popped and the name
					// is pushed. Any other symbol is an operand and is rendered at once.
					if(i+1<equation.Length) if(equation[i+1]== "(" || equation[i+1] == "{")
						{ stk.Push(1); eType[i]= EquType.Function; while(prior >= 5) Sort(3); Sort(2); continue; }
					eType[i]= EquType.Operand; Sort(1);
					break;
				}
			}
			while(stackNum > 0) Sort(3);
			// Once the stack is flushed, the picture of the whole expression is taken from
			// finish[0].
			return new EndVision(this.finish[0].bmp, this.strng);
		}
		/// <summary>
		/// Создание финального елемента
		/// </summary>
		private VisEqu FinVis(string value)
		{
			// red pen for watcher and blue for select
			int a = 0; int b = 1; int c = 0;
			// A token inside sel switches to pen 1, background brush 2 and text brush 3, which are
			// the highlight colors.
			if(i>=sel[0] && i<=sel[1]) { a = 1; b = 2; c = 3; }
			// The 1x1 bitmap only serves to measure the text. Each Graphics is released when the
			// next one takes its place.
			System.Drawing.Bitmap one = new System.Drawing.Bitmap(1,1);
			if(g != null) g.Dispose();
			g= System.Drawing.Graphics.FromImage(one);
			// The page is sized exactly to the measured text.
			this.page = new System.Drawing.Bitmap((int)g.MeasureString(value, font).Width,
				(int)g.MeasureString(value, font).Height);
			g.Dispose(); one.Dispose();
			g = System.Drawing.Graphics.FromImage(page);
			g.FillRectangle(this.brush[b], 0, 0, this.page.Width, this.page.Height);
			// '#' is an empty slot and is drawn as a filled box in the middle third of the width;
			// any other text is drawn with '_' shown as spaces.
			if(value== "#") g.FillRectangle(this.brush[c], page.Width/3+1, page.Height*2/9+2, page.Width/3, page.Height/2-1);
			else g.DrawString(value.Replace("_", " "), font, this.brush[c], 0, 0);
			// For the cursor's token, a line is drawn along the bottom and a vertical caret is
			// added.
			if(watch[0] == i)
			{
				g.DrawLine(this.pen[a], 0, page.Height-2, page.Width-1, page.Height-2);
				try
				{// перед выражением
					// The removal keeps the first watch[1] characters and the last one, so in the
					// monospaced font the width equals watch[1]+1 characters. For 'abc' with
					// watch[1] = 1 it measures 'ac', which puts the caret after 'b'. A watch[1]
					// beyond the text makes Remove throw, and the caret is then skipped; -1 draws
					// it at the left edge.
					if(watch[1] > -1)
						g.DrawLine(this.pen[a], (int)g.MeasureString(value.Remove(watch[1],
							value.Length- watch[1]-1), font).Width-1, 2, (int)g.MeasureString(value.Remove(watch[1],
							value.Length- watch[1]-1), font).Width-1, page.Height-2);
					else g.DrawLine(this.pen[a], 0, 2, 0, page.Height-2);
				}
				catch{}
			}
			// The layout record starts at offset 0,0 with the text's size, and DrawWizard adds the
			// offset of each enclosing composite. The '@' filler for a missing left operand is
			// marked invisible, so MousePlace never hits it.
			equ[i] = new MemEqu(value, 0, 0, this.page.Height, this.page.Width, i, i+"_", EquType.Operand, i+"_",
						(value!="@")? true : false, null, null,
							-1, -1, 1, false, 0);
			// The center passed on is half the text height.
			return new VisEqu(this.page, value, (int)g.MeasureString(value, font).Height/2, i+"_", 1, i);
		}
		/// <summary>
		/// Создание элемента внутри списка
		/// </summary>
		private void DrawWizard(int pageWidth, int pageHeight, System.Drawing.Point[] bmp, int maxC,
								EquImage value, int num, int center, bool visible, int open, int close, string elements, int layer)
		{
			// Composes the last bmp.Length finished pictures into one page at the offsets in bmp.
			// It draws the symbol of value and, where needed, brackets, cursor and resize handle,
			// then folds those finish slots into one. When num lies inside sel the colors switch
			// to highlight, as in FinVis.
			int a = 0; int b = 1; int c = 0;
			if(num>=sel[0] && num<=sel[1]) { a = 1; b = 2; c = 3; }
			int strFin = bmp.Length;	// кол-во символов целого элемента

			// Исключение для бесконечного ввода аргументов
			if(value.equ==CanvasControl.Type[(int)Type.Line]
					&& value.rev==9) finishNum-= 4;
			
			// For a line element with 9 arguments, finishNum has just been lowered by 4, so the
			// last four finished slots are not composed; its drawing branch reads them at
			// finishNum to finishNum+2.
			this.page = new System.Drawing.Bitmap(pageWidth, pageHeight);
			g.Dispose();
			g = System.Drawing.Graphics.FromImage(page);
			g.FillRectangle(this.brush[b], 0, 0,
				this.page.Width, this.page.Height);
			//вставка символов сформированного элемента
			for(int j = 0; j < strFin; j++)
			{
				// Each child's picture is drawn at its offset, and every equ index listed in its
				// '_'-separated els moves by the same offset, so positions add up through nesting:
				// a token at (3,0) in a child placed at (10,4), whose composite is placed at
				// (20,0), ends at (33,4).
				g.DrawImage(finish[finishNum-(strFin-j)].bmp, bmp[j].X, bmp[j].Y);
				string[] split= finish[finishNum-(strFin-j)].els.Split('_');
				for(int i=0; i<split.Length-1; i++)
				{
					equ[Convert.ToInt16(split[i])].absX+= bmp[j].X;
					equ[Convert.ToInt16(split[i])].absY+= bmp[j].Y;
				}
			}
			// need1 and need2 give the left x and the height of the brackets drawn when external
			// is set; returned_action marks results whose empty equ slots get placeholders.
			int need1= 0;
			int need2= 0;
			bool external= false;
			bool returned_action= false;
			// действия для операндов
			if(value.equ == "+" && finish[finishNum-2].equ!="@")	// +
			{
				// For binary signs, finish[finishNum-2] is the left operand, so the sign is drawn
				// just right of it on the center line maxC; when that operand is the '@' filler,
				// the branches further down draw the sign at the left edge instead.
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+1, maxC,		finish[finishNum-2].bmp.Width+7, maxC);
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+4, maxC-3,	finish[finishNum-2].bmp.Width+4, maxC+3);
			}
			else if(value.equ=="-" && finish[finishNum-2].equ!="@")	// -
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+1, maxC,	finish[finishNum-2].bmp.Width+7, maxC);
			else if(value.equ=="±" && finish[finishNum-2].equ!="@")	// ±
			{
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+1, maxC-1,	finish[finishNum-2].bmp.Width+7, maxC-1);
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+4, maxC-4,finish[finishNum-2].bmp.Width+4, maxC+2);
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+1, maxC+4,	finish[finishNum-2].bmp.Width+7, maxC+4);
			}
			else if(value.equ=="%" && finish[finishNum-2].equ!="@")	// %
			{
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+1, maxC-4,	finish[finishNum-2].bmp.Width+7, maxC-4);
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+4, maxC-2, finish[finishNum-2].bmp.Width+4, maxC+4);
				g.DrawLine(this.pen[a], finish[finishNum-2].bmp.Width+1, maxC+1, finish[finishNum-2].bmp.Width+7, maxC+1);
			}
			else if(value.equ=="+")	// +
			{
				g.DrawLine(pen[a], 1, maxC, 7, maxC);
				g.DrawLine(pen[a], 4, maxC-3, 4, maxC+3);
			}
			else if(value.equ=="-")	// -
				g.DrawLine(pen[a], 1, maxC, 7, maxC);
			else if(value.equ=="±")	// ±
			{
				g.DrawLine(pen[a], 1, maxC-1, 7, maxC-1);
				g.DrawLine(pen[a], 4, maxC-4, 4, maxC+2);
				g.DrawLine(pen[a], 1, maxC+4, 7, maxC+4);
			}
			else if(value.equ=="%")	// %
			{
				g.DrawLine(pen[a], 1, maxC-4, 7, maxC-4);
				g.DrawLine(pen[a], 4, maxC-2, 4, maxC+4);
				g.DrawLine(pen[a], 1, maxC+1, 7, maxC+1);
			}
			else if(value.equ=="$")	// $
				g.DrawRectangle(pen[a], finish[finishNum-2].bmp.Width+2,
					maxC-4, 4, 7);
			else if(value.equ=="*")	// *
				g.DrawEllipse(pen[a], finish[finishNum-2].bmp.Width+1,
					maxC-1, 0, 1);
			else if(value.equ=="†")	// †
			{
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+2, maxC-2,
					finish[finishNum-2].bmp.Width+6, maxC+2);
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+2, maxC+2,
					finish[finishNum-2].bmp.Width+6, maxC-2);
			}
			else if(value.equ=="/")	// /
				g.DrawLine(pen[a], 2, finish[finishNum-2].bmp.Height, maxC+1, finish[finishNum-2].bmp.Height);
			else if(value.equ==":")	// :
			{
				g.DrawEllipse(pen[a], finish[finishNum-2].bmp.Width+1, maxC-2, 0, 1);
				g.DrawEllipse(pen[a], finish[finishNum-2].bmp.Width+1, maxC+1, 0, 1);
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+3, maxC-1, finish[finishNum-2].bmp.Width+9, maxC-1);
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+3, maxC+1, finish[finishNum-2].bmp.Width+9, maxC+1);
			}
			else if(value.equ=="=")	// =
			{
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+1, maxC-1,
					finish[finishNum-2].bmp.Width+7, maxC-1);
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+1, maxC+1,
					finish[finishNum-2].bmp.Width+7, maxC+1);
			}
			else if(value.equ=="—")	// —
			{
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+1, maxC,
					finish[finishNum-2].bmp.Width+9, maxC);
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+6, maxC+3,
					finish[finishNum-2].bmp.Width+9, maxC);
				g.DrawLine(pen[a], finish[finishNum-2].bmp.Width+6, maxC-3,
					finish[finishNum-2].bmp.Width+9, maxC);
			}
			else if(value.equ== CanvasControl.Type[(int)Type.Integral] && value.rev==2)	// intgrl
			{	// Рисует элемент "df"
				// 'd' is drawn above and below a bar that spans the width of 'd' plus the last
				// argument.
				SizeF size= g.MeasureString("d", font);
				g.DrawString("d", font, this.brush[c],
					((int)size.Width+finish[finishNum-1].bmp.Width)/2-(int)size.Width/2, maxC-(int)size.Height);
				g.DrawString("d", font, this.brush[c], 2, maxC+2);
				g.DrawLine(pen[a], 2, maxC, (int)size.Width+finish[finishNum-1].bmp.Width+2, maxC);
				returned_action= true;
			}
			else if(value.equ== CanvasControl.Type[(int)Type.Root] && value.rev==2)	// sqrt
			{
				// The radical is built from five segments, placed from the last argument's width
				// and the height of finish[finishNum-2] measured up from the bottom of the page,
				// with a short hook at the right end.
				g.DrawLine(pen[a], finish[finishNum-1].bmp.Width- 5,
					page.Height- finish[finishNum-2].bmp.Height/2+3,
						finish[finishNum-1].bmp.Width- 1,
							page.Height- finish[finishNum-2].bmp.Height/2+1);
				g.DrawLine(pen[a], finish[finishNum-1].bmp.Width- 1,
					page.Height- finish[finishNum-2].bmp.Height/2+1,
						finish[finishNum-1].bmp.Width,
							page.Height- 3);
				g.DrawLine(pen[a], finish[finishNum-1].bmp.Width,
					page.Height- 3,
						finish[finishNum-1].bmp.Width+ 4,
							page.Height- finish[finishNum-2].bmp.Height - 1);
				g.DrawLine(pen[a], finish[finishNum-1].bmp.Width+ 4,
					page.Height- finish[finishNum-2].bmp.Height - 1,
						page.Width- 3, page.Height- finish[finishNum-2].bmp.Height- 1);
				g.DrawLine(pen[a], page.Width- 3, page.Height - finish[finishNum-2].bmp.Height- 1,
					page.Width- 3, page.Height- finish[finishNum-2].bmp.Height+2);
				returned_action= true;
			}
			else if(value.equ == "!")	// !
				g.DrawString(value.equ, font, this.brush[c],
					finish[finishNum-1].bmp.Width-2,
					maxC-(int)g.MeasureString(value.equ, font).Height/2);
			else if(!can && value.equ== CanvasControl.Type[(int)Type.Matrix] && value.rev>=3)	// MATRIX
			{
				// A matrix with at least 3 arguments only gets brackets, from the left edge over
				// the full page height.
				need2= page.Height;
				external= true;
				returned_action= true;
			}
			else if(!can && value.equ== CanvasControl.Type[(int)Type.Table] && value.rev>=3)	// {
			{
				// A table gets a curly left brace of eight segments spanning the page height.
				g.DrawLine(pen[a], 6, 1, 5, 2);
				g.DrawLine(pen[a], 5, 2, 4, 5);
				g.DrawLine(pen[a], 4, 5, 5, page.Height/2-2);
				g.DrawLine(pen[a], 5, page.Height/2-2, 2, page.Height/2);
				g.DrawLine(pen[a], 2, page.Height/2, 5, page.Height/2+2);
				g.DrawLine(pen[a], 5, page.Height/2+2, 4, page.Height-6);
				g.DrawLine(pen[a], 4, page.Height-6, 5, page.Height-3);
				g.DrawLine(pen[a], 5, page.Height-3, 6, page.Height-2);
				returned_action= true;
			}
			else if(value.equ== CanvasControl.Type[(int) Type.Ln] && value.rev==1)
			{
				g.DrawLine(pen[a], 1, page.Height/2+4, 5, page.Height/2+2);
				g.DrawLine(pen[a], 5, page.Height/2+2, 6, page.Height-3);
				g.DrawLine(pen[a], 6, page.Height-3, page.Width- finish[finishNum-1].bmp.Width-3, 1);
				g.DrawLine(pen[a], page.Width- finish[finishNum-1].bmp.Width-3, 1, page.Width-3, 1);
				g.DrawLine(pen[a], page.Width-3, 1, page.Width-3, 4);
			}
			else if(value.equ == CanvasControl.Type[(int)Type.Line] && value.rev==9)	// internal massif
			{
				// x and y come from the first two of the four slots set aside earlier; the frame
				// is x high and y+3 wide.
				int x= Convert.ToInt16(finish[finishNum+1].equ);
				int y= Convert.ToInt16(finish[finishNum  ].equ);
				// Для отлика массива от матричного элемента
				System.Drawing.Pen[] pens;
				// A selected plot draws every series in the highlight pen; otherwise the first ten
				// series each get their own color.
				if(a != 0) pens= new Pen[10] {
					pen[a], pen[a], pen[a], pen[a], pen[a],
					pen[a], pen[a], pen[a], pen[a], pen[a]
				};
				else pens= new System.Drawing.Pen[10] {
					System.Drawing.Pens.Red,
					System.Drawing.Pens.Blue,
					System.Drawing.Pens.Brown,
					System.Drawing.Pens.YellowGreen,
					System.Drawing.Pens.Pink,
					System.Drawing.Pens.DarkGoldenrod,
					System.Drawing.Pens.Firebrick,
					System.Drawing.Pens.Indigo,
					System.Drawing.Pens.Khaki,
					System.Drawing.Pens.Violet
				};
				// Рисует решетку для создания отрезков
				g.DrawLine((a==0)? System.Drawing.Pens.Gray : pen[a],
					1, x/2+1, y+3, x/2+1);
				g.DrawLine((a==0)? System.Drawing.Pens.Gray : pen[a],
					y/2+2, 1, y/2+2, x);
				// Заполняет значения для отрезков
				string[] split= finish[finishNum+2].equ.Split(new char[2] { '|', '_' });
				int smaxc= split.Length;
				string[,] ss= new string[smaxc, split[0].Split(new char[1] { '¦' }).Length];
				for(int j=0; j<ss.GetLength(1); j++)
					for(int i=0; i<ss.GetLength(0); i++)
						ss[i,j]= split[i].Split(new char[1] { '¦' })[j];
				// Рисует отрезки
				for(int j=0; j<ss.GetLength(1); j++)
					for(int i=1; i<ss.GetLength(0); i++)
						if(ss[i-1,j]!="NaN" && ss[i,j]!="NaN")
							if(Math.Abs(Convert.ToInt32(ss[i-1,j])-Convert.ToInt32(ss[i,j]))!=x)
								g.DrawLine(pens[(j>9)? 1 : j], i-1+2, Convert.ToInt32(ss[i-1,j])+1,
											i+2, Convert.ToInt32(ss[i,j])+1);
				// Рамка
				g.DrawLine(pen[a], 1, 1, 1, x);
				g.DrawLine(pen[a], 1, 1, y+3, 1);
				g.DrawLine(pen[a], y+3, 1, y+3, x);
				g.DrawLine(pen[a], 1, x+1, y+3, x+1);
				returned_action= true;
			}
			else if(value.equ == CanvasControl.Type[(int)Type.Derivative] && value.rev==2)	// der
			{
				// The name is centered on center, and the brackets start after the name plus the
				// last argument's width, as high as finish[finishNum-2] plus 2.
				g.DrawString(value.equ, font, this.brush[c], 0, center-(int)g.MeasureString(value.equ, font).Height/2);
				need1= (int)g.MeasureString(value.equ, font).Width+ finish[finishNum-1].bmp.Width;
				need2= finish[finishNum-2].bmp.Height+2;
				external= true;
				returned_action= true;
			}
			else if(value.equ==CanvasControl.Type[(int)Type.Sum] && value.rev==4)	// sum
			{
				// mid is half the wider of the last two arguments, and glob is the bottom of the
				// last argument placed at bmp[3]; the sign is drawn from there, and a 'd' goes
				// left of bmp[1].
				int mid= (Math.Max(finish[finishNum-2].bmp.Width, finish[finishNum-1].bmp.Width))/2;
				int glob= bmp[3].Y+ finish[finishNum-1].bmp.Height;
				g.DrawLine(pen[a], mid+3, glob, mid+4, glob+2);
				g.DrawLine(pen[a], mid+1, glob, mid+3, glob);
				g.DrawLine(pen[a], mid+1, glob, mid, glob+1);
				g.DrawLine(pen[a], mid, glob+1, mid, glob+24);
				g.DrawLine(pen[a], mid, glob+24, mid-1, glob+25);
				g.DrawLine(pen[a], mid-1, glob+25, mid-3, glob+25);
				g.DrawLine(pen[a], mid-3, glob+25, mid-4, glob+23);
				g.DrawString("d", font, this.brush[c], bmp[1].X- (int)g.MeasureString("d", font).Width,
								bmp[1].Y+ finish[finishNum-3].center- (int)g.MeasureString("d", font).Height/2);
				returned_action= true;
			}
			else if(value.equ==CanvasControl.Type[(int)Type.Prod] && value.rev==4)	// prod
			{
				// Like the sum branch, except that mid also counts the '=' drawn between the
				// third-last and second-last arguments.
				int mid = Math.Max(finish[finishNum-1].bmp.Width,
					finish[finishNum-3].bmp.Width+(int)g.MeasureString("=", font).Width+finish[finishNum-2].bmp.Width)/2;
				int glob = bmp[3].Y+ finish[finishNum-1].bmp.Height;
				g.DrawLine(pen[a], mid-8, glob, mid+8, glob);
				g.DrawLine(pen[a], mid-8, glob, mid, glob+11);
				g.DrawLine(pen[a], mid-7, glob, mid+1, glob+11);
				g.DrawLine(pen[a], mid+8, glob, mid+8, glob+2);
				g.DrawLine(pen[a], mid+7, glob, mid+8, glob+2);
				g.DrawLine(pen[a], mid+8, glob+19, mid+6, glob+21);
				g.DrawLine(pen[a], mid+8, glob+19, mid+8, glob+21);
				g.DrawLine(pen[a], mid+1, glob+11, mid-8, glob+22);
				g.DrawLine(pen[a], mid-8, glob+22, mid+8, glob+22);
				g.DrawLine(pen[a], mid-7, glob+21, mid+8, glob+21);
				g.DrawString("=", font, this.brush[c], bmp[2].X- (int)g.MeasureString("=", font).Width,
					bmp[2].Y+ finish[finishNum-2].center- (int)g.MeasureString("=", font).Height/2);
				returned_action= true;
			}
			else if(value.equ == CanvasControl.Type[(int)Type.Differential] && value.rev==4)	// Диф. уравнение
			{
				int mid = Math.Max(finish[finishNum-1].bmp.Width,
					finish[finishNum-3].bmp.Width+ (int)g.MeasureString("=", font).Width + finish[finishNum-2].bmp.Width)/2;
				int glob = bmp[3].Y+ finish[finishNum-1].bmp.Height;
				g.DrawLine(pen[a], mid-10, glob, mid+10, glob);
				g.DrawLine(pen[a], mid-8, glob, mid-8, glob+22);
				g.DrawLine(pen[a], mid-7, glob, mid-7, glob+22);
				g.DrawLine(pen[a], mid+8, glob, mid+8, glob+22);
				g.DrawLine(pen[a], mid+7, glob, mid+7, glob+22);
				g.DrawLine(pen[a], mid-10, glob+22, mid-5, glob+22);
				g.DrawLine(pen[a], mid+5, glob+22, mid+10, glob+22);
				g.DrawString("=", font, this.brush[c], bmp[2].X- (int)g.MeasureString("=", font).Width,
					bmp[2].Y+ finish[finishNum-2].center- (int)g.MeasureString("=", font).Height/2);
				returned_action= true;
			}
			else if(value.equ== CanvasControl.Type[(int)Type.Type] && value.rev==1)	// T
				g.DrawString("T", font, this.brush[c], (int)finish[finishNum-1].bmp.Width, 0);
			else if((value.equ== CanvasControl.Type[(int)Type.Arg]
					|| value.equ== CanvasControl.Type[(int)Type.Mod]
					|| value.equ== CanvasControl.Type[(int)Type.Alg]) && value.rev==3)	// Если Arg, Mod или Alg
			{
				// 'alg' is drawn as 'A' and the others as 'M'; the brackets start after 'M' plus
				// the widths of the last two arguments.
				g.DrawString((value.equ== "alg")? "A" : "M", font, this.brush[c], 0,
					center-(int)g.MeasureString(value.equ, font).Height/2);
				need1= (int)g.MeasureString("M", font).Width+ finish[finishNum-1].bmp.Width+ finish[finishNum-2].bmp.Width + 1;
				need2= finish[finishNum-3].bmp.Height+2;
				external= true;
				returned_action= true;
			}
			else if((value.equ== CanvasControl.Type[(int)Type.Par]
					|| value.equ== CanvasControl.Type[(int)Type.Abs]) && value.rev==1)	// Если | |
			{
				g.DrawLine(pen[a], 2, 1, 2, page.Height-2);
				g.DrawLine(pen[a], page.Width-3, 1, page.Width-3, page.Height-2);
			}
			else if(value.equ == "(")	// Если (
			{
				// '(' only gets brackets over the full page height, starting at the left edge.
				need2= page.Height;
				external= true;
			}
			else if(value.equ!="{" && value.equ!="}" && value.equ!=")" && value.equ!="^")	// All
			{
				// Any other name is drawn at the left, and the separator CanvasControl.fun is
				// drawn just left of bmp[1] through bmp[open-1]. open is then set to -1 for the
				// stored record, and the brackets begin after the name.
				g.DrawString(value.equ, font, this.brush[c], 0,
					maxC-(int)g.MeasureString(value.equ, font).Height/2+1);
				for(int j=1; j<open; j++)
					g.DrawString(CanvasControl.fun.ToString(), font, this.brush[c], bmp[j].X- (int)g.MeasureString(";", font).Width,
						maxC-(int)g.MeasureString(";", font).Height/2+1);
				
				need1= (int)g.MeasureString(value.equ, font).Width;
				need2= page.Height;
				open= -1;
				external= true;
				returned_action= true;
			}
			// Рисует скобки
			if(external)
			{
				// левая
				g.DrawLine(pen[a], need1+4, 1, need1+3, 2);
				g.DrawLine(pen[a], need1+3, 2, need1+2, 5);
				g.DrawLine(pen[a], need1+2, 5, need1+2, need2-6);
				g.DrawLine(pen[a], need1+2, need2-6, need1+3, need2-3);
				g.DrawLine(pen[a], need1+3, need2-3, need1+4, need2-2);
				// правая
				g.DrawLine(pen[a], page.Width-5, 1, page.Width-4, 2);
				g.DrawLine(pen[a], page.Width-4, 2, page.Width-3, 5);
				g.DrawLine(pen[a], page.Width-3, 5, page.Width-3, need2-6);
				g.DrawLine(pen[a], page.Width-3, need2-6, page.Width-4, need2-3);
				g.DrawLine(pen[a], page.Width-4, need2-3, page.Width-5, need2-2);
			}

			if(returned_action)
			{
				// Empty equ slots from num+2 up to the close index of num+1 are filled with
				// invisible placeholder records pointing at num+1 and that close index.
				int w= num+2;
				for(; w < equ[num+1].close; w++)
					if(equ[w] == null) equ[w] = new MemEqu("", 0, 0, 0, 0, w, "",
						EquType.Other, "", false, null, null,
						num+1, equ[num+1].close, -1, false, 0);
			}
			// The first child's slot becomes the composite: it takes the element list and center,
			// and its layer is the given one for matrix, table and line elements, otherwise one
			// above the larger of the first and last child's layers.
			finish[finishNum-strFin].els= elements;
			finish[finishNum-strFin].equ= finish[finishNum-1].equ;
			finish[finishNum-strFin].center= center;
			finish[finishNum-strFin].layer= (value.equ== CanvasControl.Type[(int)Type.Matrix]
									|| value.equ== CanvasControl.Type[(int)Type.Table]
									|| value.equ== CanvasControl.Type[(int)Type.Line])?
										layer : Math.Max(finish[finishNum-strFin].layer,
											finish[finishNum-1].layer)+ 1;
			// On the cursor's element, a line is drawn along the bottom and a caret: at the right
			// edge for watch[1] > -1, at the left edge for -1, and below -1 after the first
			// -watch[1]-1 letters of the name (so -3 puts it after two letters). Matrix, table and
			// line elements also get the 5-pixel square that Click tests in a 6-pixel zone.
			if(watch[0] == num)
			{
				if(visible)
				{
					g.DrawLine(pen[a], 0, page.Height-1, page.Width-1, page.Height-1);
					if(watch[1] > -1)
						g.DrawLine(pen[a], page.Width-1, 1, page.Width-1, page.Height-1);
					else
					{
						// Внутри имени функции - за буквой -watch[1]-2
						int cx= (watch[1] < -1)? (int)g.MeasureString(value.equ.Substring(0, -watch[1]- 1), font).Width- 1 : 0;
						g.DrawLine(pen[a], cx, 1, cx, page.Height-1);
					}
					// Для drag'ов рисует квадрат
					if(value.equ== CanvasControl.Type[(int)Type.Matrix]
							|| value.equ== CanvasControl.Type[(int)Type.Table]
							|| value.equ== CanvasControl.Type[(int)Type.Line])
						g.FillRectangle(brush[c], page.Width- 5, page.Height- 5, page.Width, page.Height);
				}
			}
			// Двойной вызов равен вызову equ[num] = new MemEqu(...),
			// но не как не влияет на num
			equ[num] = new MemEqu(value.equ, 0, 0, this.page.Height, this.page.Width,
				num, num+"_", eType[num], finish[finishNum-(strFin)].els, true, null, null,
					open, close, finish[finishNum-(strFin)].layer, true, 0);
			// The composite keeps the new page, and finishNum drops by strFin-1: with 5 slots used
			// and 3 children, the composite sits at index 2 and the next free slot is 3.
			finish[finishNum-(strFin)].bmp= page;
			finishNum -= strFin-1;
		}
	}
}
