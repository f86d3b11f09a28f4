/*
 * Keeps a scrollable sheet of equation and text blocks, turns commands from the host into edits,
 * calculations and layout changes, and saves, loads and exports the sheet. The els array holds the
 * blocks, each an Elements control placed on panel1 on a 9-pixel grid; picNum names the current
 * block, and inPic tells whether keystrokes go into that block or to the red cursor tpb at X,Y.
 * Mouse handlers on panel1 and on each block drive the cursor, rubber-band selection and dragging,
 * with timer1 pacing edge scrolling and timer2 separating a click from a drag. Insert dispatches
 * command strings, Calculate evaluates a block against earlier ':' definitions, and SaveCanvas and
 * OpenCanvas share one record format. The shared static tables Lang and Type must be filled by
 * LangSel before messages or graph checks are used.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

namespace BelreRex
{
    public class CanvasControl : Control
    {
        /// <summary>
        /// Function names for the chosen notation, set by LangSel. Code reads entries by position,
        /// such as Type[1] for graph in Calculate and Insert, so TypeEURO and TypeWORLD must keep
        /// the same order.
        /// </summary>
        public static string[] Type;
        /// <summary>
        /// European spellings. They line up index for index with TypeWORLD, for example sh with
        /// sinh and tg with tan.
        /// </summary>
        public static string[] TypeEURO = {"diff","graph", "expand","ln", 
                                              "sh", "ch", "th", "cth", "sech", "cosech",
                                              "arsh","arch","arth","arcth",
                                              "sign", "arcsin", "arccos", "arctg", "arcctg",
                                              "sin", "cos", "tg", "ctg", "sec", "cosec",
	                                          "lg", "log", "perc", "sqr", "sqrt",
                                              "tr", "abs", "det", "rank", "invert", "trans", "arg",
                                              "vminor","minor", "alg", "mat","sys", 
                                              "arcsec", "arccosec", "integral", 
                                              "a2t", "row", "col", "el", "rows", "cols",
                                              "xy2pol", "pol2xy", "sum", "product" 
                                              , "Re", "Im"};
        public static string[] TypeWORLD = {"diff","graph", "expand","ln", 
                                              "sinh", "cosh", "tanh", "coth", "sech", "csch",
                                              "asinh","acosh","atanh","acoth",
                                              "sign", "asin", "acos", "atan", "acot",
                                              "sin", "cos", "tan", "cot", "sec", "csc",
	                                          "log10", "log", "perc", "sqr", "sqrt",
                                              "tr", "abs", "det", "rank", "invert", "trans", "arg",
                                              "vminor","minor", "alg", "mat","sys", 
                                              "arcsec", "arccosec", "integral", 
                                              "a2t", "row", "col", "el", "rows", "cols",
                                              "xy2pol", "pol2xy", "sum", "product"
                                              , "Re", "Im"};

        /// <summary>
        /// Messages for the chosen language, set by LangSel and read by fixed index. 74 is the
        /// dialog title and the HTML generator name. 75 and 81 build the paste-too-long message. 77
        /// and 83 are the selection prompts. 78 is the export error, 79 the HTML charset and 80 the
        /// program id. 81 with 82 replaces an over-long answer. Every language table must keep each
        /// message at the same index.
        /// </summary>
        public static string[] Lang;
        /// <summary>
        /// The blank strings only hold positions, so that later messages keep their indexes.
        /// </summary>
        public static string[] LangRU = {"Не все пустые элементы заполнены.",
	                                    "Не все пустые операторы заполнены.",
	                                    " - неопределено.",
	                                    "Системы не поддерживаются.",
	                                    "Аргумент должен быть скаляром.",
	                                    "Пределы функции должны быть целыми действительными числами.",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    " - функция неопределена.",
                                        "Значение вышло за пределы максимально-допустимого положительного числа.",
                                        "Значение вышло за пределы минимально-допустимого отрицательного числа.","",
	                                    "Невозможно разобрать строку: ","","",
	                                    "Значение вышло за пределы максимально-допустимого для байта.","","",
                                        "Значение вышло за пределы максимально-допустимого при увеличении.",
                                        "Значение вышло за пределы минимально-допустимого при уменьшении.",
                                        "Необходимо увеличить количество значащих цифр (\"Меню\" >> \"Опции\" >> \"Вычисления\" >> \"Макс. длина чисел\").","",
	                                    "Основание системы счисления должно принимать значение от 1 до 37.",
                                        "Деление на ноль.",
	                                    "Логарифм нуля не существует.",
	                                    "Аргумент должен быть действительным.",
	                                    "Количество строк или столбцов первой матрицы не соответствует количеству строк или столбцов второй матрицы.",
                                        "Матрицы не соответственные.","Матрица-делитель не квадратная.",
	                                    "Векторное произведение доступно только для векторов заданных тремя компонентами.",
	                                    "Не могу вычислить.",
	                                    "Матрица не квадратная.","Факториал существует только от натуральных чисел.",
	                                    "Не существует, матрица вырожденная (определитель матрицы равен нулю).","Пример задан не верно.",
	                                    "Аргумент не может быть скаляром.",
	                                    "По заданным критериям ответ найти невозможно. Проверьте настройки программы (\"Меню\" >> \"Опции\" >> \"Вычисления\" >> \"Ответ (множества)\").",
	                                    "Ноль не может быть основанием логарифма.",
	                                    "Единица не может быть основанием логарифма.",
	                                    "Клеточные матрицы не поддерживаются (нельзя вычислить матрицу, один или несколько элементов которой - матрицы).",
                                        "TalviMex Studio",
                                        "Невозможно вставить","формат не поддерживается",
	                                    "Выделите разбираемое выражение или его часть.",
                                        "Произошла ошибка при экспорте документа.",
                                        "utf-8","TalviMex Studio PPC","Длина выражения слишком велика для корректного его отображения.","Ответ помещён в буфер обмена операционной системы.","Выделите переменную по которой будет производиться дифференцирование выражения.",
                                        "Задайте переменную по которой будет производиться дифференцирование выражения."};
        /// <summary>
        /// Aligned to the same indexes as the other tables.
        /// </summary>
        public static string[] LangUA = {"Не всі пусті елементи заповнені.",
	                                    "Не всі пусті оператори заповнені.",
	                                    " - невизначено.",
                                        "Системы не поддерживаются.",
	                                    "Аргумент должен быть скаляром.",
	                                    "Пределы функции должны быть целыми действительными числами.",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    " - функція невизначена.",
	                                    "Значення вийшло за межі гранично допустимого додатнього числа.",
	                                    "Значення вийшло за межі гранично допустимого від'ємного числа.","",
	                                    "Неможливо розібрати рядок: ","","",
	                                    "Значення вийшло за межі гранично допустимого для байта.","","",
	                                    "Значення вийшло за межі гранично допустимого при збільшенні.",
	                                    "Значення вийшло за межі гранично допустимого при зменшенні.",
	                                    "Необхідно збільшити кількість значущих цифр (\"Меню\" >> \"Опції\" >> \"Обчислення\" >> \"Макс. довжина чисел\").","",
          	                             "Основа системи числення може бути від 1 до 37.",
                                        "Ділення на нуль.",
	                                    "Логарифм нуля не існує.",
	                                    "Аргумент повинен бути дійсним.",
	                                    "Кількість рядків або стовпців першої матриці не відповідає кількості рядків або стовпців другої.",
                                        "Матриці не відповідні.","Матриця-дільник не квадратна.", 
                                        "Векторний добуток доступний лише для векторів, заданних трьома компонентами.", 
	                                    "Неможливо обчислити.",
	                                    "Матриця не квадратна.","Факторіал існує лише від натуральних чисел.",
	                                    "Не існує, мартиця вироджена (визначник матриці дорівнює нулю).","Приклад заданий невірно.",
	                                    "Аргумент не може бути скалярною величиною.",
	                                    "За даними критеріями знайти відповідь неможливо. Перевірте правильність настройки програми (\"Меню\" >> \"Опції\" >> \"Обчислення\" >> \"Відповідь (множини)\").", 
	                                    "Нуль не може бути основою логарифму.", 
	                                    "Одиниця не може бути основою логарифму.",
	                                    "Клітинкові матриці не підтримуються (неможливо обчислити матрицю, якщо один або декілька її елементів також є матрицями).",
	                                    "TalviMex Studio",
                                        "Неможливо вставити","формат не підтримується",
	                                    "Виділіть вираз для розбору або його частину.",
                                        "Помилка при експорті документу",
                                        "utf-8","TalviMex Studio PPC","Довжина виразу занадто велика для коректного відображення.","Відповідь збережена в буфері операційної системи.","Відиліть змінну, за якою буде виконуватися диференціювання.",
                                        "Задайте змінну, за якою буде виконуватися диференціювання виразу."};
	
        /// <summary>
        /// The first block has six messages, and the run of blank strings brings " - function is
        /// not defined." to the same index as in the other tables.
        /// </summary>
        public static string[] LangEN = {"Fill in all empty elements.",
	                                    "Provide an operator.",
	                                    " - not defined.",
	                                    "Systems not supported.",
	                                    "Argument must be scalar.",
	                                    "Limits must be integer.",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    " - function is not defined.",
	                                    "Result is above max. allowed positive number.",
	                                    "Result is below min. allowed negative number.","",
	                                    "Can't parse string: ","","",
	                                    "Result is above max. allowed for byte.","","",
	                                    "Result is above max. allowed when increasing.",
	                                    "Result is below min. allowed when decreasing.",
	                                    "Increase maximum number length (\"Menu\" >> \"Options\" >> \"Calculation\" >> \"Max. number length\").","",
        	                             "Numeral system base must be within 1 to 37 range.",
                                        "Division by zero.",
	                                    "Logarithm of zero is not defined.",
	                                    "Argument must be a real number.",
	                                    "Number of rows and/or columns of matrices or vectors do not match.",
                                        "Number of rows and/or columns of matrices or vectors do not match.",
                                        "Divisor matrix must be square.", 
                                        "Cross product can only be calculated for three-component vectors.", 
	                                    "Can't calculate.",
	                                    "Matrix must be square.","Factorial is defined for real numbers.",
	                                    "Matrix is noninvertible (determinant equals zero)","Example is incorrect.",
	                                    "Argument can not be scalar, must be matrix or vector.",
	                                    "Can not solve. Check program options.", 
	                                    "Logarithm can not have 0 as its base.", 
	                                    "Logarithm can not have 1 as its base.",
	                                    "Can't parse matrix (Matrices within matrices not supported).",
	                                    "TalviMex Studio",
                                        "Can't insert.","Can not parse",
	                                    "Select expression or part of it.",
                                        "Export error.",
                                        "utf-8","TalviMex Studio PPC","Equation too long for visualisation.","Result placed to clipboard.","Highlight variable to differenciate by.", 
                                        "Assign variable to differenciate by."};
    
        /// <summary>
        /// This table has five leading messages, so its gap holds one extra blank string to keep
        /// every later index aligned with the others.
        /// </summary>
        public static string[] LangDE = {"Nicht alle leeren Elemente sind gefüllt.",
	                                    "Nicht alle leeren Operatoren sind gefüllt.",
	                                    " - unbestimmt.",
	                                    "Die Systemen werden nicht unterstützt.",
	                                    "Argument muss ein Skalar sein.",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","",
	                                    "","","","", "","","","", "","","","", "",
	                                    " - die Funktion ist nicht bestimmt.",
	                                    "Der Wert ist oberhalb der maximalen Grenze für positive Zahlen.",
	                                    "Der Wert ist unterhalb der minimalen Grenze für negative Zahlen.","",
	                                    "Fehler in der Zeile: ","","",
	                                    "Der Wert ist ausserhalb der maximal zulassigen Grenzen für ein Byte.","","",
	                                    "Der Wert stieg uber die maximale Grenze bei Vergroßerung.",
	                                    "Der Wert sank unter die minimale Grenze bei Verkleinerung.",
	                                    "Sie mussen Anzahl der bedeutenden Ziffern vergrossern (\"Menü\" >> \"Optionen\" >> \"Berechnungen\" >> \"max. Länge der Zahlen\").","",
          	                             "Die Basis fur das Zahlensystem muss zwischen 1 und 37 liegen.",
	                                    "Division durch Null.",
	                                    "Logarithmus von Null ist nicht definiert.",
	                                    "Das Argument soll reell sein.",
	                                    "Die Anzahl der Zeilen oder Spalten der ersten Matrix entspricht nicht der Anzahl der Zeilen oder Spalten der zweiten Matrix.",
                                        "Die Spaltenanzahl der ersten Matrix etspricht nicht der Zeilenanzahl der zweiten.","Die Teiler-Matrix ist nicht quadratisch.", 
                                        "Vektorprodukt ist nur für Vektoren mit drei Komponenten zulässig.", 
	                                    "Unmöglich zu rechnen.",
	                                    "Die Matrix ist nicht quadratisch.","Fakultät ist nur für naturliche Zahlen definiert.",
	                                    "Ist nicht existent, die Matrix ist ausgeartet (Determinante gleich Null).","Das Beispiel ist falsch angegeben.",
	                                    "Das Argument darf kein Skalar sein.",
	                                    "Nach den aufgegebenen Kriterien es ist unmöglich die Antwort zu finden. Prüfen Sie die Einstellungen des Programms (\"Menü\" >> \"Optionen\" >> \"Berechnungen\" >> \"Antwort (Mengen)\").", 
                                      "Die Null kann keine Basis des Logarithmus sein.", 
	                                    "Die Eins kann keine Basis des Logarithmus sein.",
	                                    "Blockmatrizen werden nich unterstützt (Matrizen können nich als Matrizeneinträge dienen).",
	                                    "TalviMex Studio",
                                        "Einsetzen ist unmöglich","Das Format wird nicht unterstützt",
	                                    "Markieren Sie den zu behandelnden Ausdruck oder ein Teil davon.",
                                        "Beim Export des Dokumentes hat ein Fehler geschehen.",
                                        "utf-8","TalviMex Studio PPC","Der Ausdruck ist zu lang für eine korrekte Anzeige.","Das Ergebniss wurde in der Zwischenablage plaziert.","Markieren Sie die Variable, nach der differenziert werden soll.",
                                        "Geben Sie die Variable an, nach der differenziert werden soll."};

        /// <summary>
        /// num and length are handed unchanged to Numeric and Symbolic in Calculate.
        /// </summary>
        public int num;
        public int length;
        /// <summary>
        /// Integer option codes from the host. Calculate maps fraction 0 to 2, anstype 0 to 3,
        /// sysset 0 to 1 and corner 0 to 1 onto the enum fields below. A code outside those ranges
        /// leaves the enum at its previous value.
        /// </summary>
        public int fraction;
        public int anstype;
        public int sysset;
        public int corner;

        /// <summary>
        /// Enum forms of the codes above, refreshed at each Calculate. The initial values hold
        /// until a code first maps.
        /// </summary>
        public FractionType fraction2 = FractionType.None;
        public AnswerType ansType2 = AnswerType.All;
        public SysSettings sysset2 = SysSettings.None;
        public CornerType cornert2 = CornerType.Rad;
	    
	    /// <summary>
	    /// tpb is the red 9×9 cursor shown in cursor mode. err is the error popup, which is removed
	    /// from panel1 on most presses and calculations.
	    /// </summary>
	    protected System.Windows.Forms.PictureBox tpb;
        protected ErrorProvider err;

        /// <summary>
        /// Code of the last language passed to LangSel. An unknown code is still stored here, while
        /// Lang keeps its previous table.
        /// </summary>
        protected string language = "RU";
        /// <summary>
        /// sep is the current culture's decimal separator, and fun is the character typed between
        /// function arguments, chosen so it never equals sep.
        /// </summary>
        public static char sep;
        public static char fun;

        static CanvasControl()
        {
            // Formatting 0.5 with the current culture and trimming the digits leaves only the
            // separator: "0.5" gives '.', and "0,5" gives ','. With '.' the argument separator is
            // ','; with any other separator it is ';'.
            string half = Convert.ToString(0.5);
            sep = Convert.ToChar(half.TrimStart('0').TrimEnd('5'));
            fun = sep == '.' ? ',' : ';';
        }

        /// <summary>
        /// Default font height for new blocks. SetSize changes it only when no block is selected or
        /// being edited.
        /// </summary>
        public int fontsize;
        /// <summary>
        /// Thickness of both scroll bars in pixels. Set it through ScrollLength so the layout is
        /// rebuilt.
        /// </summary>
        public int scrolllength;
        public int ScrollLength
        {
            get { return scrolllength; }
            // Rebuilding at once keeps the bars, viewport and sheet sized for the new thickness at
            // the current Width and Height.
            set { scrolllength = value; CanvasResize(Width, Height); }
        }
	    
	    /// <summary>
	    /// Default colours for new blocks, in the four slots that SaveCanvas writes. SetColor
	    /// changes a slot here only when no block is affected.
	    /// </summary>
	    public Color[] clr;
	    /// <summary>
	    /// Empty strings leave the matching table unchanged, so the host can switch only the
	    /// language or only the notation. An unrecognised type also leaves Type as it was.
	    /// </summary>
	    public void LangSel(string name, string type)
	    {
		    if (name != "")
		    {
			    language = name;
			    if (name == "RU") Lang = LangRU;
			    else if (name == "UA") Lang = LangUA;
			    else if (name == "EN") Lang = LangEN;
			    else if (name == "DE") Lang = LangDE;
		    }
		    if (type != "")
		    {
			    if (type == "EURO") Type = TypeEURO;
			    else if (type == "WORLD") Type = TypeWORLD;
		    }
	    }
	
        /// <summary>
        /// X,Y is the cursor position on the 9-pixel grid and the place where new blocks are added.
        /// picNum is the index in els of the current block.
        /// </summary>
        protected int X;
        protected int Y;
        protected int picNum;
        /// <summary>
        /// Grab point inside the dragged block, in the block's own coordinates, taken at the press.
        /// </summary>
        protected int xPos;
        protected int yPos;
	    /// <summary>
	    /// True while keystrokes go to els[picNum] (edit mode); false while the cursor tpb is
	    /// shown.
	    /// </summary>
	    protected bool inPic;
	    /// <summary>
	    /// IsPickedUp marks a move in progress. CanScroll allows one edge-scroll step and is set
	    /// again by each timer1 tick.
	    /// </summary>
	    protected bool IsPickedUp;
	    protected bool CanScroll;
        protected bool mousedown = false;

        /// <summary>
        /// Graphics object reassigned by each method that paints into a new bitmap.
        /// </summary>
        protected Graphics g;
        protected Brush brush;

        protected System.Windows.Forms.Timer timer1;
        protected System.Windows.Forms.Timer timer2;
        
        public System.Windows.Forms.HScrollBar hScrollBar1;
        public System.Windows.Forms.VScrollBar vScrollBar1;
        
        protected System.Windows.Forms.Panel panel1;
        
        protected System.Windows.Forms.Panel canvas;
        /// <summary>
        /// Blocks on the sheet. An empty sheet holds a single null slot rather than a zero-length
        /// array; ElementsAdd fills that slot first.
        /// </summary>
        public Elements[] els = new Elements[1];

        /// <summary>
        /// Rubber-band state: pnt is the press point, tpnt the last pointer position, and pressed
        /// stays true between a real press on the empty sheet and its release.
        /// </summary>
        private Point pnt;
        private Point tpnt;
        private bool pressed;
        private Bitmap FillV;
        private Bitmap FillH;
        /// <summary>
        /// The four one-pixel edges of the rubber-band rectangle.
        /// </summary>
        private PictureBox[] pbGrid;
        private Brush brsh;
        
        /// <summary>
        /// canvas is the viewport and panel1 the sheet inside it that the scroll bars move. The
        /// host sets the public options, then ScrollLength and the size.
        /// </summary>
        public CanvasControl()
        {
            canvas = new System.Windows.Forms.Panel();
            panel1 = new System.Windows.Forms.Panel();
            hScrollBar1 = new System.Windows.Forms.HScrollBar();
            vScrollBar1 = new System.Windows.Forms.VScrollBar();
            tpb = new System.Windows.Forms.PictureBox();
            // The edges start at zero size and are added to panel1 only while a rubber band is
            // drawn.
            pbGrid = new PictureBox[4];
            for (int i = 0; i < pbGrid.Length; i++)
            {
                pbGrid[i] = new PictureBox();
                pbGrid[i].BackColor = Color.Gray;
                pbGrid[i].Size = new Size(0, 0);
            }
            // timer1 ticks every 50 ms to re-arm edge scrolling. timer2 runs once for 200 ms after
            // a selected block is pressed, and a release before it stops counts as a click.
            timer1 = new System.Windows.Forms.Timer();
            timer1.Interval = 50;
            timer1.Tick += new EventHandler(timer1_Tick);
            timer2 = new System.Windows.Forms.Timer();
            timer2.Interval = 200;
            timer2.Tick += new EventHandler(timer2_Tick);
            // Both bars move the sheet, so panel1 is offset by their values.
            hScrollBar1.ValueChanged += new EventHandler(ScrollBars_ValueChanged);
            vScrollBar1.ValueChanged += new EventHandler(ScrollBars_ValueChanged);
            panel1.BackColor = Color.White;
            panel1.MouseDown += new MouseEventHandler(panel1_MouseDown);
            panel1.MouseMove += new MouseEventHandler(panel1_MouseMove);
            panel1.MouseUp += new MouseEventHandler(panel1_MouseUp);
            // panel1 sits inside canvas, so only the part of the sheet that lies within canvas is
            // visible.
            canvas.Controls.Add(panel1);
            Controls.Add(canvas);
            Controls.Add(hScrollBar1);
            Controls.Add(vScrollBar1);
        }

        /// <summary>
        /// Each tick allows one auto-scroll step, and picBox_MouseMove clears CanScroll after
        /// stepping. This limits edge scrolling to 10 pixels per tick.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            CanScroll = true;
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Disabling itself closes the click window, so picBox_MouseUp then treats the release
            // as the end of a drag.
            timer2.Enabled = false;
        }

        public void CanvasResize(int w, int h)
        {
            // d is the scroll bar thickness. The horizontal bar stops d pixels short so the
            // vertical bar keeps the bottom-right corner.
            int d = scrolllength;
            Size = new Size(w, h);
            hScrollBar1.Size = new Size(Width - d, d);
            hScrollBar1.Location = new Point(0, Height - d);
            vScrollBar1.Size = new Size(d, Height - d);
            vScrollBar1.Location = new Point(Width - d, 0);
            canvas.Size = new Size(w - d, h - d);
            // The sheet is one control size larger than the furthest block edge, so there is
            // always a screen of empty room to scroll into. Example: Width 800 and a block
            // reaching x = 1000 give hScrollBar1.Maximum 1800 and a sheet 1800 wide.
            Point pr = PictureMax();
            hScrollBar1.Maximum = Width + pr.X;
            vScrollBar1.Maximum = Height + pr.Y;
            // Setting LargeChange to the bar length makes one page click move by about the visible
            // width or height.
            hScrollBar1.LargeChange = hScrollBar1.Width;
            vScrollBar1.LargeChange = vScrollBar1.Height;
            panel1.Size = new Size(Width + pr.X, Height + pr.Y);
        }

        public void ElementsAdd(int x, int y, ElType et)
        {
            // els grows by one only when its last slot is taken, so the single null slot of an
            // empty sheet is filled instead. Example: a full array of 3 becomes 4, with the new
            // block at index 3; an empty sheet's one slot is reused at index 0.
            int d = els.Length + 1;
            if (els[d - 2] != null)
            {
                Elements[] dt = els;
                els = new Elements[d];
                for (int i = 0; i < dt.Length; i++)
                    els[i] = dt[i];
            }
            // The new block becomes current and inPic is set, so the following input goes into it.
            picNum = els.Length - 1;
            // The block takes the current default fontsize and clr.
            els[picNum] = new Elements("", false, fontsize, clr, et);
            els[picNum].Location = new Point(x, y);
            els[picNum].MouseUp += new MouseEventHandler(picBox_MouseUp);
            els[picNum].MouseMove += new MouseEventHandler(picBox_MouseMove);
            els[picNum].MouseDown += new MouseEventHandler(picBox_MouseDown);
            panel1.Controls.Add(els[picNum]);
            inPic = true;
        }

        /// <summary>
        /// Removes els[picNum]. When click is true, it first moves the cursor to where the block
        /// was.
        /// </summary>
        public void PictureDelete(bool click)
        {
            // Snaps the block's position the same way a press on the sheet does, with the 4-pixel
            // centre offset. A block at x 40 gives X = 9 * round(36 / 9) = 36.
            X = 9 * (int)Math.Round((double)(els[picNum].Location.X - 4) / 9, 0);
            Y = 9 * (int)Math.Round((double)(els[picNum].Location.Y - 4) / 9, 0);
            // Passing a null sender moves the cursor without starting a rubber band or changing
            // the selection.
            if (click) panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, X, Y, 0));
            // Removing the last block leaves one null slot behind instead of an empty array.
            if (els.Length == 1)
            {
                panel1.Controls.Remove(els[picNum]);
                els[picNum] = null;
            }
            else
            {
                panel1.Controls.Remove(els[picNum]);
                els[picNum] = null;
                // Otherwise the array shrinks by one and the remaining blocks keep their order.
                // Every index after picNum moves down by one, so callers looping over els must
                // recheck the same index.
                Elements[] dt = els;
                int b = els.Length - 1;
                els = new Elements[b];
                int z = 0;
                for (int i = 0; i < dt.Length; i++)
                {
                    if (dt[i] != null) els[z++] = dt[i];
                }
                // picNum falls back to the first block, since the old index may now name another
                // block or lie past the end.
                picNum = 0;
            }
        }

        /// <summary>
        /// Returns the furthest right and bottom edges of all blocks, and of the cursor while it is
        /// shown, or (0,0) for an empty sheet. CanvasResize, PicDraw and OpenCanvas size the sheet
        /// and scroll ranges from it.
        /// </summary>
        public Point PictureMax()
        {
            Point current = new Point(0, 0);
            for (int i = 0; i < els.Length; i++)
            {
                if (els[i] != null)
                {
                    if (els[i].Location.X + els[i].Width > current.X)
                        current.X = els[i].Location.X + els[i].Width;
                    if (els[i].Location.Y + els[i].Height > current.Y)
                        current.Y = els[i].Location.Y + els[i].Height;
                }
            }
            if (!inPic && tpb != null)
            {
                if (tpb.Location.X + tpb.Width > current.X)
                    current.X = tpb.Location.X + tpb.Width;
                if (tpb.Location.Y + tpb.Height > current.Y)
                    current.Y = tpb.Location.Y + tpb.Height;
            }
            return (current);
        }

        /// <summary>
        /// Puts bmp into els[inc] inside a 3-pixel white margin, with a black frame one pixel in
        /// when ingrid marks the block being edited, then resizes the sheet and scroll ranges. With
        /// a null bmp it only does the resize, which is how moves and deletions refresh the
        /// extents. Returns bmp unchanged.
        /// </summary>
        private Bitmap PicDraw(Bitmap bmp, int inc, bool ingrid)
        {
            if (bmp != null)
            {
                // Example: a 100×20 bitmap gives a 106×26 block with the content drawn at (3,3).
                // The mouse handlers subtract those 3 pixels before passing coordinates to Click
                // and Drag.
                els[inc].Size = new Size(bmp.Width + 6, bmp.Height + 6);
                Bitmap roundingframe = new Bitmap(bmp.Width + 6, bmp.Height + 6);
                g = Graphics.FromImage(roundingframe);
                g.FillRectangle(Brushes.White, 0, 0, roundingframe.Width, roundingframe.Height);
                if (ingrid) g.DrawRectangle(Pens.Black, 1, 1, roundingframe.Width - 3, roundingframe.Height - 3);
                g.DrawImage(bmp, 3, 3);
                g.Dispose();
                els[inc].Image = roundingframe;
                els[inc].Size = roundingframe.Size;
            }
            Point pr = PictureMax();
            hScrollBar1.Maximum = Width + pr.X;
            vScrollBar1.Maximum = Height + pr.Y;
            hScrollBar1.LargeChange = hScrollBar1.Width;
            vScrollBar1.LargeChange = vScrollBar1.Height;
            panel1.Size = new Size(Width + pr.X, Height + pr.Y);
            return bmp;
        }

        private void ScrollBars_ValueChanged(object sender, EventArgs e)
        {
            // Negative offsets slide the sheet left and up inside canvas by the scroll amounts.
            panel1.Location = new Point(-hScrollBar1.Value, -vScrollBar1.Value);
        }
        
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        /// <summary>
        /// Handles left presses on a block. A selected block is picked up so the whole selection
        /// can move. Otherwise the block becomes the one being edited, and the press goes to its
        /// editor, or picks the block up when it lands on the border.
        /// </summary>
        private void picBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                panel1.Controls.Remove(err);
                // d becomes the index of the pressed block in els.
                int d = 0;
                for (; d < els.Length; d++)
                    if (sender == els[d]) break;
                // Pressing a selected block starts a group move and opens timer2's 200 ms window;
                // releasing inside that window turns the press into a click.
                if (els[d] != null && els[d].select)
                {
                    IsPickedUp = true;
                    xPos = e.X;
                    yPos = e.Y;
                    mousedown = true;
                    picNum = d;
                    els[picNum].BringToFront();
                    timer2.Enabled = true;
                }
                else
                {
                    // Pressing an unselected block leaves cursor mode: the cursor is removed and
                    // every selection is cleared, because no block at a non-negative position lies
                    // left of or above (-9,-9).
                    if (panel1.Controls.Contains(tpb))
                    {
                        panel1.Controls.Remove(tpb);
                        SelArPic(new Point(-9, -9), new Point(-9, -9));
                    }
                    if (picNum != d)
                    {
                        // UnSel deletes a text block left empty, which shifts the later elements,
                        // so the pressed element is looked up again.
                        UnSel(picNum);
                        d = Array.IndexOf(els, sender);
                        if (d >= 0) picNum = d;
                    }
                    // A press within 3 pixels of the edge, inside the white margin PicDraw adds,
                    // picks the block up for moving instead of editing its content.
                    if (e.X <= 3 || e.X >= els[picNum].Width - 3 || e.Y <= 3 || e.Y >= els[picNum].Height - 3)
                    {
                        IsPickedUp = true;
                        xPos = e.X;
                        yPos = e.Y;
                    }
                    // When the border is pressed while edit mode is already on, nothing is sent to
                    // the editor. In every other case the press, shifted by the 3-pixel margin,
                    // goes to the equation or text editor, and the image it returns is redrawn
                    // with a frame.
                    if (IsPickedUp && inPic)
                    {
                    }
                    else if (els[picNum].et == ElType.Equ)
                        PicDraw(els[picNum].vis.Click(els[picNum].equation, e.X - 3, e.Y - 3), picNum, true);
                    else if (els[picNum].et == ElType.Txt)
                        PicDraw(els[picNum].txt.Click(els[picNum].equation, e.X - 3, e.Y - 3), picNum, true);
                    // Edit mode starts here, and mousedown lets picBox_MouseMove follow the drag.
                    els[picNum].BringToFront();
                    inPic = true;
                    mousedown = true;
                }
            }
        }
        
        /// <summary>
        /// While the button is down, moves the picked-up block or selection with the pointer and
        /// scrolls near the edges; otherwise it passes the drag to the block's editor.
        /// </summary>
        private void picBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (mousedown)
            {
                if (IsPickedUp)
                {
                    // Edge scrolling compares the pointer's position on the sheet with the edges
                    // of the visible area. Only the first matching edge in the else-if chain
                    // scrolls, 10 pixels per timer1 tick, and only while the block has not passed
                    // the sheet boundary on that side.
                    if ((els[picNum].Location.X) + e.X > Width - panel1.Location.X-vScrollBar1.Width
                        && els[picNum].Location.X + els[picNum].Width < panel1.Width)
                    {
                        timer1.Enabled = true;
                        if (CanScroll) 
                        { hScrollBar1.Value += 10; CanScroll = false; }
                    }
                    else if (panel1.Location.X + els[picNum].Location.X < 5
                        && els[picNum].Location.X > 0 && hScrollBar1.Value > 0)
                    {
                        timer1.Enabled = true;
                        if (CanScroll) 
                        { hScrollBar1.Value = Math.Max(0, hScrollBar1.Value - 10); CanScroll = false; }
                    }
                    else if ((els[picNum].Location.Y) + e.Y > Height - panel1.Location.Y - hScrollBar1.Height
                        && els[picNum].Location.Y + els[picNum].Height < panel1.Height)
                    {
                        timer1.Enabled = true;
                        if (CanScroll) 
                        { vScrollBar1.Value += 10; CanScroll = false; }
                    }
                    else if (panel1.Location.Y + els[picNum].Location.Y < 5
                        && els[picNum].Location.Y > 0 && vScrollBar1.Value > 0)
                    {
                        timer1.Enabled = true;
                        if (CanScroll) 
                        { vScrollBar1.Value = Math.Max(0, vScrollBar1.Value - 10); CanScroll = false; }
                    }
                    // With the bounds at int.MaxValue, the upper-limit checks pass for any
                    // position on the sheet; in effect only moves past 0 are limited.
                    int bw = int.MaxValue;
                    int bh = int.MaxValue;
                    Elements el = els[picNum];
                    if (IsPickedUp)
                    {
                        Point pt = new Point(0, 0);
                        Point pt2 = new Point(el.Location.X, el.Location.Y);
                        // e is relative to the block, which moves with the pointer, so e.X - xPos
                        // is the shift since the last move. A leftward shift that would bring the
                        // block to 0 or less leaves pt.X at 0, pinning the block to the sheet's
                        // left edge.
                        if (el.Location.X + (e.X-xPos) > 0 && el.Location.X < bw - Width)
                            pt.X = el.Location.X + (e.X-xPos);
                        else if (e.X > xPos)
                            pt.X = bw - Width;
                        else if ((el.Location.X + (e.X-xPos)) > 0)
                            pt.X = el.Location.X + (e.X-xPos);
                        if (el.Location.Y + (e.Y-yPos) > 0 && el.Location.Y + (e.Y-yPos) < bh - Height)
                            pt.Y = el.Location.Y + (e.Y-yPos);
                        else if (e.Y > yPos)
                            pt.Y = bh - Height;
                        else if (el.Location.Y + (e.Y-yPos) > 0)
                            pt.Y = el.Location.Y + (e.Y-yPos);
                        // pt2 becomes the shift actually applied to this block.
                        pt2 = new Point(pt.X - pt2.X, pt.Y - pt2.Y);
                        // A selected block drags the whole selection. SAP is the selection's
                        // top-left corner, and a shift that would push it past 0 on an axis is
                        // dropped for that axis rather than shortened. Example: with SAP.X 5 and a
                        // shift of -8, pt2.X becomes 0 and the group stays put horizontally.
                        if (els[picNum].select)
                        {
                            Point SAP = els[picNum].Location;
                            for (int i = 0; i < els.Length; i++)
                                if (els[i].select)
                                {
                                    if (els[i].Location.X < SAP.X)
                                        SAP.X = els[i].Location.X;
                                    if (els[i].Location.Y < SAP.Y)
                                        SAP.Y = els[i].Location.Y;
                                }
                            if (SAP.X + pt2.X < 0)
                                pt2.X = 0;
                            if (SAP.Y + pt2.Y < 0)
                                pt2.Y = 0;
                            for (int i = 0; i < els.Length; i++)
                                if (els[i].select)
                                    els[i].Location = new Point(els[i].Location.X + pt2.X, els[i].Location.Y + pt2.Y);
                        }
                        else
                            el.Location = pt;
                    }
                }
                else
                {
               	    // Without a pick-up, the drag belongs to the editor. Coordinates lose the
               	    // 3-pixel margin, and a non-null result replaces both the image and the stored
               	    // equation string.
               	    if (els[picNum].et == ElType.Equ)
			        {
			            EndVision pc = els[picNum].vis.Drag(els[picNum].equation, e.X - 3, e.Y - 3);
			            if (pc != null)
                        {
                            PicDraw(pc.bmp, picNum, true);
                            els[picNum].equation = pc.equ;
                        }
			        }
			        if (els[picNum].et == ElType.Txt)
			        {
                        EndVision pc = els[picNum].txt.Drag(els[picNum].equation, e.X - 3, e.Y - 3);
                        if (pc != null)
                        {
                            PicDraw(pc.bmp, picNum, true);
                            els[picNum].equation = pc.equ;
                        }
			        }
                }
            }
        }
        
        private void picBox_MouseUp(object sender, MouseEventArgs e)
        {
            // A release while timer2 still runs, within 200 ms of pressing a selected block,
            // counts as a click. The selection is snapped and cleared, and the press is replayed;
            // it now finds the block unselected and opens it for editing at that point.
            if (timer2.Enabled) 
            {
                timer2.Enabled = false;
                // Snapping here rounds the position itself, with no 4-pixel offset: x 40 gives 9 *
                // round(4.44) = 36, and x 41 gives 45.
                for (int i = 0; i < els.Length; i++)
                    if (els[i].select) els[i].Location = new Point(9 * (int)Math.Round((double)els[i].Location.X / 9, 0), 9 * (int)Math.Round((double)els[i].Location.Y / 9, 0));
                PicDraw(null, 0, true);
                SelArPic(new Point(-9, -9), new Point(-9, -9));
                timer1.Enabled = false;
                picBox_MouseDown(sender, e);
                IsPickedUp = false;
                mousedown = false;
                return;
            }
            // At the end of a drag, every moved block snaps to the grid, and PicDraw with null
            // refreshes the sheet size.
            if (IsPickedUp)
            {
                if (els[picNum].select)
                {
                    for (int i = 0; i < els.Length; i++)
                        if (els[i].select)
                        {
                            els[i].Location = new Point(9*(int)Math.Round((double)els[i].Location.X/9,0), 9*(int)Math.Round((double)els[i].Location.Y/9,0));
                            PicDraw(null, i, true);
                        }
                }
                else
                {
                    els[picNum].Location = new Point(9*(int)Math.Round((double)els[picNum].Location.X/9,0), 9*(int)Math.Round((double)els[picNum].Location.Y/9,0));
                    PicDraw(null, picNum, true);
                }
                IsPickedUp = false;
            }
            // timer1 stops with the drag; edge scrolling needs it running to re-arm CanScroll.
            mousedown = false;
            timer1.Enabled = false;
        }

        /// <summary>
        /// Shifts every block whose top lies below from by inc rounded to grid steps. It skips
        /// index pn (-1 skips none) and any block the shift would move above 0. The step is 9 *
        /// ((inc + 5) / 9) with integer division: inc 13 gives 18, inc 9 gives 9, inc -14 gives -9.
        /// Nothing moves when the first block is null or has an empty equation.
        /// </summary>
        public void ToDown(int from, int inc, int pn)
	    {
		    if (els != null && els.Length > 0 && els[0] != null && els[0].equation != "")
		    {
                for (int i = 0; i < els.Length; i++)
				    if (from < els[i].Location.Y && i != pn)
                        if (els[i].Location.Y + 9*((inc+5) / 9) >= 0)
                            els[i].Location = new Point(els[i].Location.X, els[i].Location.Y + 9*((inc+5) / 9));
		    }
	    }

        /// <summary>
        /// Evaluates block inc and shows the answer. With '=' (numeric) or the em dash (symbolic),
        /// the answer is appended to the block; 'dot' and 'dota' run the same evaluations but make
        /// the block show only the answer. Earlier blocks ending in ':' are passed as definitions.
        /// Returns false only when a dot or dota evaluation fails.
        /// </summary>
        public bool Calculate(string value, int inc, bool ingrid)
        {
            panel1.Controls.Remove(err);
            Cursor.Current = Cursors.WaitCursor;
            // Drops any answer already shown by keeping the text before the first '=' or em dash,
            // so recalculation does not stack answers.
            string[] tmparr = els[inc].equation.Split('=', '\u2014');
		    els[inc].equation = tmparr[0];
		    // Collects the equation blocks above inc, or on the same row to its left, whose last
		    // image is ':'. These are the definitions visible to this block.
		    Stack st = new Stack();
		    for (int i = 0; i < els.Length; i++)
			    if (els[i].et == ElType.Equ)
			        if (els[inc].Location.Y > els[i].Location.Y || els[inc].Location.Y == els[i].Location.Y && els[inc].Location.X > els[i].Location.X)
				        if (els[i].vis.img[els[i].vis.img.Length-1].equ == ":") st.Push(i);  
		    int[] tmpint = new int[st.Count];
		    // Popping reverses the stack. The bubble sort that follows puts the indexes in reading
		    // order, top to bottom and then left to right, whatever order they were pushed in.
		    for(int i = 0; i < tmpint.Length; i++) tmpint[i] = (int)st.Pop();
		    for (int i = 0; i < tmpint.Length; i++)
		    {
			    for (int j = 1; j < tmpint.Length; j++)
				    if (els[tmpint[j]].Location.Y < els[tmpint[j - 1]].Location.Y ||
					    els[tmpint[j]].Location.Y == els[tmpint[j - 1]].Location.Y &&
				        els[tmpint[j]].Location.X < els[tmpint[j - 1]].Location.X)
				    {
					    int dt = tmpint[j - 1];
					    tmpint[j - 1] = tmpint[j];
					    tmpint[j] = dt;
				    }
		    }
		    int[] param = new int[tmpint.Length];
		    // Walks a definition's images backward from the one before ':', starting a count at 2
		    // and adding each image's rev minus 1. At the first image reached with the count at 1,
		    // that index becomes f, and its rev becomes param. Example: with four images and
		    // img[2].rev equal to 0, the count falls to 1 at index 2, the next step stops at index
		    // 1, and param is img[1].rev.
		    for (int i = 0; i < tmpint.Length; i++)
		    {
			    int f = 2;
			    for (int j = els[tmpint[i]].vis.img.Length - 2; j >= 0; j--)
			    {	
				    if (f == 1)
				    {
					    f = j;
					    break;
				    }
				    f += els[tmpint[i]].vis.img[j].rev - 1;
			    }
			    param[i] = els[tmpint[i]].vis.img[f].rev;			
		    }
		    // Each definition becomes a Parametr. img[param] is the first argument, and the images
		    // after it, up to but not including ':', form the body. When param is above 0, the equ
		    // strings of the images before it are passed as a third array.
		    ParamWizard pw = new ParamWizard(new Parametr[tmpint.Length]);
		    for (int i = 0; i < pw.pars.Length; i++) 
			    if (tmpint[i] > -1) 
			    {
				    EquImage[] tmp = new EquImage[els[tmpint[i]].vis.img.Length-(param[i]+2)];
				    for (int k=param[i]+1; k < els[tmpint[i]].vis.img.Length-1; k++)
					    tmp[k-(param[i]+1)] = els[tmpint[i]].vis.img[k];
				    if (param[i]==0) 
					    pw.pars[i] = new Parametr(els[tmpint[i]].vis.img[0].equ, tmp);
				    else
				    {
					    string[] tmpparam = new string[param[i]];
					    for(int k=0;k<param[i];k++)
						    tmpparam[k] = els[tmpint[i]].vis.img[k].equ;
					    pw.pars[i] = new Parametr(els[tmpint[i]].vis.img[param[i]].equ, tmp, tmpparam);
				    }
			    }
		    // Maps the host's integer options onto the evaluator's enums. An unmatched code leaves
		    // the enum as the last call set it.
		    switch (fraction)
		    {
                case 0: fraction2 = FractionType.None; break;
                case 1: fraction2 = FractionType.Fraction; break;
                case 2: fraction2 = FractionType.Auto; break;
            }
            switch (anstype)
            {
                case 0: ansType2 = AnswerType.All; break;
                case 1: ansType2 = AnswerType.Real; break;
                case 2: ansType2 = AnswerType.Imaginary; break;
                case 3: ansType2 = AnswerType.Single; break;
            }
            switch (sysset)
            {
                case 0: sysset2 = SysSettings.None; break;
                case 1: sysset2 = SysSettings.Unique; break;
            }
            switch (corner)
            {
                case 0: cornert2 = CornerType.Rad; break;
                case 1: cornert2 = CornerType.Deg; break;
            }
		    string end = "";
		    // Symbolic evaluation always uses FractionType.Auto, whatever the fraction option. Any
		    // other value leaves end empty.
		    if (value == "=" || value == "dot") end = els[inc].dec.Numeric(els[inc].vis.img, pw, fraction2, num, length, ansType2, sysset2, cornert2);  
		    else if (value == "\u2014" || value == "dota")	 end = els[inc].dec.Symbolic(els[inc].vis.img, pw, FractionType.Auto, num, length, ansType2, sysset2, cornert2);  
		    // An answer over 3800 characters, outside a graph, is copied to the clipboard and
		    // replaced by an error message built from Lang[81] and Lang[82].
		    if (!els[inc].equation.StartsWith(Type[1]) && end.Length > 3800)
		    {
			    Clipboard.SetText(end);
			    end = "err{" + Lang[81] + " " + Lang[82] + "}";
		    }
		    // Errors arrive as err{message}. The popup gets the text between the braces and is
		    // placed below the block, or on top of it for dot and dota, where the block holds only
		    // the answer.
		    if (end.StartsWith("err{"))
		    {
			    if (inPic && picNum == inc)
			    {
                    err = new ErrorProvider(end.Remove(end.Length - 1, 1).Remove(0, 4));
				    err.Location = new Point(els[inc].Location.X,  els[inc].Location.Y + ((value != "dot" && value != "dota") ? els[inc].Height : 0));
				    panel1.Controls.Add(err);
				    err.Show();
			    }
			    // A failed dot or dota evaluation deletes els[picNum], which in Insert's analysis
			    // path is this new block, and returns false so the caller leaves the layout alone.
			    if (value == "dot" || value == "dota")
			    {
				    PictureDelete(false);
				    Cursor.Current = Cursors.Default;
				    return false;
			    }
			    // Otherwise the answer becomes '#'. The graph branch below skips it, and the other
			    // branches display it after the sign.
			    end = "#";
		    }
		    EndVision ev = new EndVision(null, "");
		    // For a graph, the evaluator's result replaces the last two ';' fields of the
		    // equation: 'p;q;r;s' with result R becomes 'p;q;R'. value is cleared so Action below
		    // appends nothing.
		    if (els[inc].equation.StartsWith(Type[1]))
		    {
			     if (end != "#")
			     {
				    string[] words2 = els[inc].equation.Split(';');
				    string combined2 = "";
				    for (int i = 0; i < words2.Length - 2; i++)
					    combined2 += words2[i] + ";";
				    els[inc].equation = combined2 + end;
			     }
			     value = "";
		    }
		    else if (value == "dot" || value == "dota")
			     if (end != els[inc].vis.strng) ev = els[inc].vis.Init(end);
			     else { els[inc].equation = els[inc].vis.strng; els[inc].BringToFront(); Cursor.Current = Cursors.Default; return true; }
		    else value = value + (end.StartsWith("-") ? "@" + end : end);
		    // By here value is the sign plus the answer, or empty for a graph; a leading minus
		    // gets '@' in front, so '=' and '-3' give '=@-3'. Dot and dota have already built ev
		    // from the answer alone, returning true at once when the block shows it. Action
		    // re-renders with the suffix, and is skipped when the result would equal what is
		    // shown.
		    if (value != "dot" & value != "dota")
			    if (els[inc].equation + value != els[inc].vis.strng) ev = els[inc].vis.Action(els[inc].equation, value);
			    else { els[inc].equation = els[inc].vis.strng; els[inc].BringToFront(); Cursor.Current = Cursors.Default; return true; }
            // The rendered image and Action's returned equation string both replace the block's
            // old ones.
            PicDraw(ev.bmp, inc, ingrid);
            els[inc].equation = ev.equ;
            els[inc].BringToFront();
            Cursor.Current = Cursors.Default;
            return true;
        }
        
        /// <summary>
        /// Applies font height inc to every selected block and to the one being edited,
        /// re-rendering each. When no block is affected, inc becomes the default for new blocks
        /// instead.
        /// </summary>
        public void SetSize(int inc)
        {
            bool no = false;
            for (int i = 0; i < els.Length; i++)
                if (els[i] != null) 
                    if (els[i].select || inPic && picNum == i)
                    {
                        Bitmap pc = new Bitmap(1, 1);
                        if (els[i].et == ElType.Equ)
                        {
                            els[i].vis.FontHeight = inc;
                            pc = els[i].vis.Init(els[i].equation).bmp;
                        }
                        else if (els[i].et == ElType.Txt)
                        {
                            els[i].txt.FontHeight = inc;
                            pc = els[i].txt.Init(els[i].equation).bmp;
                        }
                        // PicDraw sizes the block and sheet. The image it sets is then replaced
                        // with one framed gray in cursor mode or black in edit mode.
                        PicDraw(pc, i, true);
                        Bitmap tc = new Bitmap(pc.Width + 6, pc.Height + 6);
                        g = Graphics.FromImage(tc);
                        g.FillRectangle(new SolidBrush(Color.White), 0, 0, tc.Width, tc.Height);
                        g.DrawImage(pc, 3, 3);
                        if (!inPic) g.DrawRectangle(new Pen(Color.Gray), 1, 1, tc.Width - 3, tc.Height - 3);
                        else    g.DrawRectangle(new Pen(Color.Black), 1, 1, tc.Width - 3, tc.Height - 3);
                        els[i].Image = tc;
                        no = true;
                    }
            if (!no) fontsize = inc;
        }

        /// <summary>
        /// Same flow as SetSize, for colour slot inc: affected blocks get the colour and are
        /// re-rendered, and when none is affected the default clr[inc] changes.
        /// </summary>
        public void SetColor(Color color, int inc)
        {
            bool no = false;
            for (int i = 0; i < els.Length; i++)
                if (els[i] != null)
                    if (els[i].select || inPic && picNum == i)
                    {
                        Bitmap pc = new Bitmap(1, 1);
                        if (els[i].et == ElType.Equ)
                        {
                            els[i].vis.clr[inc] = color;
                            pc = els[i].vis.Init(els[i].equation).bmp;
                        }
                        else if (els[i].et == ElType.Txt)
                        {
                            els[i].txt.clr[inc] = color;
                            pc = els[i].txt.Init(els[i].equation).bmp;
                        }
                        PicDraw(pc, i, true);
                        Bitmap tc = new Bitmap(pc.Width + 6, pc.Height + 6);
                        g = Graphics.FromImage(tc);
                        g.FillRectangle(new SolidBrush(Color.White), 0, 0, tc.Width, tc.Height);
                        g.DrawImage(pc, 3, 3);
                        if (!inPic) g.DrawRectangle(new Pen(Color.Gray), 1, 1, tc.Width - 3, tc.Height - 3);
                        else    g.DrawRectangle(new Pen(Color.Black), 1, 1, tc.Width - 3, tc.Height - 3);
                        els[i].Image = tc;
                        no = true;
                    }
            if (!no) clr[inc] = color;
        }

	    /// <summary>
	    /// Entry point for keys and menu commands. Command words such as PASTE, RECALC or DELETE
	    /// are matched first. Anything left goes into the text block being edited, or as input to
	    /// the current equation block, creating one at the cursor when no block is being edited.
	    /// </summary>
	    public void Insert(string value)
	    {            
            // Inside equations the argument separator is stored as ';'. In a text block the typed
            // character stays as it is.
            if (value == fun.ToString() && !(inPic && els[picNum].et == ElType.Txt)) value = ";";
            panel1.Controls.Remove(err);
            
		    if (value == "INSERTTEXT") { ElementsAdd(X, Y, ElType.Txt); value = ""; }
		    // Clipboard text starting with _SM[] is a block fragment written by COPY or CUT,
		    // pasted only in cursor mode. The sixth character removed is the first record mark,
		    // which OpenCanvas does not need because it splits on that mark. With a plain _SM
		    // prefix, the text after the first four characters becomes equation input. Other text
		    // under 3800 characters goes into a text block; longer text is refused, with a preview
		    // of up to 100 characters.
		    if (value == "PASTE")
		    {
			    string temp = Clipboard.GetText();
			    if (temp != null && temp != "") 
			    {
				    if (temp.StartsWith("_SM[]"))
				    {
					    if (!inPic) OpenCanvas(temp.Remove(0,6), false);
					    return;
				    }
				    if (temp.StartsWith("_SM")) value = temp.Remove(0,4);
				    else
				    {
					    if (temp.Length < 3800) 
					    {
						    if (!inPic) ElementsAdd(X, Y, ElType.Txt);
						    if (els[picNum].et == ElType.Txt) Insert(temp);
					    }
					    else MessageBox.Show(Lang[75] + "\n\"" + (temp.Length < 100 ? temp : temp.Substring(0, 97) + "...") + "\". " + Lang[81], Lang[74]);
					    return;
				    }
			    }
		    }
            if (value == "TAB" || value == "\t") return;
            // Select-all uses a rectangle covering the whole sheet.
            if (value == "SELECTALL") SelArPic(new Point(0, 0), new Point(panel1.Size.Width, panel1.Size.Height));
            else if (value == "RECALC")
		    {
			    // Recalculates every equation block in place: exactly one '=', or a graph, means
			    // numeric, and exactly one em dash means symbolic. Only the block being edited
			    // keeps its black frame.
			    for (int i = 0; i < els.Length; i++)
			    {
				    if (els[i] == null || els[i].et == ElType.Txt) continue;
				    if (els[i] != null && (els[i].equation.Split('=').Length == 2 || els[i].equation.StartsWith(Type[1])))
				    { Calculate("=", i, (inPic && i == picNum)); continue; }
				    if (els[i] != null && els[i].equation.Split('\u2014').Length == 2)
					    Calculate("\u2014", i, (inPic && i == picNum));
			    }
			    if (panel1.Controls.Contains(tpb)) tpb.BringToFront();
		    }
		    else if (inPic && value == " " && els[picNum] != null && els[picNum].et == ElType.Equ)
		    {
			    // A space typed into an equation block whose vis.equation has length 1 turns the
			    // block into a text block at the same place. PictureDelete leaves X,Y at the
			    // block's snapped position, INSERTTEXT creates the text block there, and the old
			    // content plus the space is typed into it.
			    if (els[picNum].vis.equation.Length == 1)
			    {
				    string temp = els[picNum].vis.strng;
				    PictureDelete(false);
				    Insert("INSERTTEXT");
				    Insert(temp + " ");
			    }
		    }
		    else if (value == "\r" && (!inPic || (inPic && els[picNum] != null && els[picNum].et == ElType.Equ)))
		    {
                // Enter in cursor mode pushes lower blocks down one grid step and moves the cursor
                // 9 pixels down. In an equation block it pushes the blocks below the block's top
                // down 18 pixels and puts the cursor under the block.
                if (!inPic)
                {   ToDown(tpb.Location.Y-1, 9, -1); panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, tpb.Location.X, tpb.Location.Y + 9, 0));  }
                else
                {   ToDown(els[picNum].Location.Y, 13, -1); panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, els[picNum].Location.X, els[picNum].Location.Y + els[picNum].Height + 5, 0)); }
			    return;
		    }
            else if ((value == "BACK" || value == "DELETE" || value == "COPY" || value == "CUT") && !inPic)
            {
                // Editing commands in cursor mode. COPY and CUT store the selection with the _SM[]
                // prefix that PASTE looks for.
                if (value == "BACK" || els.Length > 0 && picNum >= 0 && picNum < els.Length && els[picNum] != null)
                {
                    bool isS = IsSelected();
                    Point tpnt = new Point(X, Y);
                    if (value == "COPY" || value == "CUT") if (isS) Clipboard.SetText("_SM[]" + SaveCanvas(false));
                    if (value == "BACK" || value == "DELETE" || value == "CUT")
                    {
                        if (isS)
                        {
                            // Each deletion compacts els, so i steps back to check the block that
                            // slid into the same index.
                            for (int i = 0; i < els.Length; i++)
                                if (els[i] != null && els[i].select)
                                {
                                    picNum = i;
                                    PictureDelete(false);
                                    i--;
                                }
                            // PictureDelete moved X,Y to each deleted block, so the earlier cursor
                            // position is restored.
                            X = tpnt.X;
                            Y = tpnt.Y;
                            PicDraw(null, 0, false);
                        }
                        else
                        {
                            // BACK with nothing selected pulls the blocks below the cursor up one
                            // grid step and moves the cursor up 9 pixels.
                            if (value == "BACK")
                            {
                                ToDown(tpb.Location.Y - 1, -14, -1);
                                panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, tpb.Location.X, tpb.Location.Y - 9, 0));
                            }
                        }
                    }
                }
            }
            else if (value == "LEFT" && !inPic) panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, tpb.Location.X - 9, tpb.Location.Y, 0));
            else if (value == "RIGHT" && !inPic) panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, tpb.Location.X + 9, tpb.Location.Y, 0));
            else if (value == "UP" && !inPic) panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, tpb.Location.X, tpb.Location.Y - 9, 0));
            else if (value == "DOWN" && !inPic) panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, tpb.Location.X, tpb.Location.Y + 9, 0));
            else if (value == "INVERT" || value == "EXPAND" || value == "DET" || value == "DIFF" || value == "CALCULATE")
            {
                // Analysis commands work on the part of the current equation picked by DotChoice.
                // A new equation block is added one grid-rounded block height below and evaluated
                // with dot for INVERT, DET and CALCULATE, or with dota for EXPAND and DIFF. On
                // success the blocks beneath are pushed down by its height. When no part is
                // picked, Lang[77] is shown.
                bool nodot = false;
                if (els[picNum] != null)
                {
                    string dot = els[picNum].vis.DotChoice();
                    string temp = els[picNum].equation;
                    // DIFF requires the picked part to parse to a single item; otherwise Lang[83]
                    // is shown and nothing is added.
                    if (value == "DIFF")
                    {
                        Visual evv = new Visual();
                        evv.Init(dot);
                        if (evv.equation.Length > 1) { MessageBox.Show(Lang[83], Lang[74]); return; }
                    }
                    if (dot != null && dot != "")
                    {
                        int temppicnum = picNum;
                        string V = value.ToLower();
                        // ElementsAdd makes the new block current, so picNum now names it while
                        // temppicnum keeps the original.
                        ElementsAdd(els[picNum].Location.X, els[picNum].Location.Y + 9 * ((els[picNum].Height + 5) / 9), ElType.Equ);
                        EndVision ev = new EndVision(null, "");
                        // DIFF builds diff{left;part}, where left is the original text before the
                        // first '=' or ':'. CALCULATE uses the part as it is. The other commands
                        // wrap it in their lowercased names, so INVERT gives invert{part},
                        // matching the Type tables.
                        if (value == "DIFF") ev = els[picNum].vis.Action(els[picNum].equation, "diff{" + temp.Split('=', ':')[0] + ";" + dot + "}");
                        else if (value == "CALCULATE") ev = els[picNum].vis.Action(els[picNum].equation, dot);
                        else ev = els[picNum].vis.Action(els[picNum].equation, V + "{" + dot + "}");
                        PicDraw(ev.bmp, picNum, true);
                        els[picNum].equation = ev.equ;
                        els[picNum].BringToFront();
                        if (Calculate((value == "INVERT" || value == "DET" || value == "CALCULATE") ? "dot" : "dota", picNum, false))
                            ToDown(els[temppicnum].Location.Y, els[picNum].Height, picNum);
                        // The answer block goes behind the others and the original block becomes
                        // current again. Any error popup is kept on top.
                        els[picNum].SendToBack();
                        picNum = temppicnum;
                        if (err != null) err.BringToFront();
                        nodot = true;
                    }
                }
                if (!nodot) MessageBox.Show(Lang[77], Lang[74]);
            }
		    else if (inPic && els[picNum] != null && els[picNum].et == ElType.Txt)
		    {
                // Input into a text block clears any selection, removes the cursor and hands the
                // value to the text editor.
                if (IsSelected()) SelArPic(new Point(-9, -9), new Point(-9, -9));
			    if (panel1.Controls.Contains(tpb)) panel1.Controls.Remove(tpb);
			    EndVision ev = els[picNum].txt.InsertManager(value);
    			PicDraw(ev.bmp, picNum, true);
	    		els[picNum].equation = ev.equ;
		    	els[picNum].BringToFront();
		    }
		    else if(inPic || !inPic && value != "=" && value != "\u2014")
		    {
			    // Equation input. In cursor mode, '=' and the em dash do nothing, since there is
			    // no block to evaluate.
			    if (IsSelected()) SelArPic(new Point(-9, -9), new Point(-9, -9));
			    if (panel1.Controls.Contains(tpb)) panel1.Controls.Remove(tpb);
			    if (!inPic) ElementsAdd(X, Y, ElType.Equ);
			    if (value == "=" || value == "\u2014")
			    {
				    if (els[picNum].equation != "")
			        {
			            // Blocks containing ':' are definitions and are not evaluated themselves.
			            if (els[picNum].equation.Split(':').Length == 1)
			            {
				            Calculate(value, picNum, true);
				            if (err != null) err.BringToFront();
			            }
			        }
			    }
			    else
			    {
				    // Any shown answer is cut off at '=' or the em dash before editing, so typing
				    // into a calculated equation drops its answer; COPY keeps it.
				    if (value != "COPY") els[picNum].equation = els[picNum].equation.Split('=', '\u2014')[0];
                    EndVision ev = els[picNum].vis.Action(els[picNum].equation, value);
				    PicDraw(ev.bmp, picNum, true);
				    els[picNum].equation = ev.equ;
				    els[picNum].BringToFront();
			    }
			    // An equation that Action reduces to '#' is deleted, and the cursor takes its
			    // place.
			    if (els[picNum].equation == "#") PictureDelete(true);
		    }
    	}

        /// <summary>
        /// Redraws block value with a plain white margin and no frame, ending its edit look. An
        /// empty text block is removed instead, through PictureDelete on els[picNum], which both
        /// callers pass as value.
        /// </summary>
        private void UnSel(int value)
        {
            if (value >= 0 && els[value] != null)
            {
                Bitmap pc = new Bitmap(1, 1);
                if (els[value].et == ElType.Equ) pc = els[value].vis.Init(els[value].equation).bmp;
                else if (els[value].et == ElType.Txt) if (els[value].equation != "") pc = els[value].txt.Init(els[value].equation).bmp;
                    else { PictureDelete(false); return; }
                Bitmap tc = new Bitmap(pc.Width + 6, pc.Height + 6);
                g = Graphics.FromImage(tc);
                g.FillRectangle(new SolidBrush(Color.White), 0, 0, tc.Width, tc.Height);
                g.DrawImage(pc, 3, 3);
                els[value].Image = tc;
            }
        }

        /// <summary>
        /// Marks block i as selected by drawing a gray frame one pixel inside its current image,
        /// over the white margin.
        /// </summary>
        private void SelectElement(int i)
        {
            Bitmap pc = new Bitmap(els[i].Width, els[i].Height);
            g = Graphics.FromImage(pc);
            g.DrawImage(els[i].Image, 0, 0);
            g.DrawRectangle(new Pen(Color.Gray), 1, 1, pc.Width - 3, pc.Height - 3);
            els[i].select = true;
            els[i].Image = pc;
        }

        /// <summary>
        /// Returns whether any block is selected and, as a side effect, points picNum at the first
        /// one. The COPY path relies on this before SaveCanvas.
        /// </summary>
        private bool IsSelected()
        {
            for (int i = 0; i < els.Length; i++)
                if (els[i] != null && els[i].select)
                {
                    picNum = i;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Selects every block whose area overlaps the rectangle from pt1 to pt2 under strict
        /// comparisons, and deselects the rest by painting their frame white. A rectangle at
        /// (-9,-9) overlaps no block at a non-negative position, so callers use it to clear the
        /// selection. A point rectangle selects a block only when the point lies strictly inside
        /// it.
        /// </summary>
        private void SelArPic(Point pt1, Point pt2)
        {
            for (int i = 0; i < els.Length; i++)
                if (els[i] != null)
                {
                    if (els[i].Location.X + els[i].Width > pt1.X
                        && els[i].Location.Y + els[i].Height > pt1.Y
                        && els[i].Location.X < pt2.X
                        && els[i].Location.Y < pt2.Y)
                    {
                        if (!els[i].select) SelectElement(i);
                        continue;
                    }
                    if (els[i].select)
                    {
                        Bitmap pc = new Bitmap(els[i].Width, els[i].Height);
                        g = Graphics.FromImage(pc);
                        g.DrawImage(els[i].Image, 0, 0);
                        g.DrawRectangle(new Pen(Color.White), 1, 1, pc.Width - 3, pc.Height - 3);
                        els[i].select = false;
                        els[i].Image = pc;
                    }
                }
        }

        /// <summary>
        /// Handles a press on the empty sheet, or a replayed one with a null sender. It leaves edit
        /// mode and places the cursor at the nearest grid cell.
        /// </summary>
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) && e.X >= 0 && e.Y >= 0)
            {
                if (inPic) UnSel(picNum);
                panel1.Controls.Remove(err);
                panel1.Controls.Remove(tpb);
                // The cursor is a 9×9 white square with a red cross through pixel 4.
                Bitmap bmp = new Bitmap(9, 9);
                Graphics tg = Graphics.FromImage(bmp);
                Pen p = new Pen(Color.Red);
                Brush br = new SolidBrush(Color.White);
                tg.FillRectangle(br, 0, 0, 9, 9);
                tg.DrawLine(p, 0, 4, 9, 4);
                tg.DrawLine(p, 4, 0, 4, 9);
                tg.Dispose(); p.Dispose(); br.Dispose();
                tpb.Size = new Size(9, 9);
                // Subtracting 4 before rounding snaps the cursor so its centre lands nearest the
                // press: e.X 50 gives 9 * round(46 / 9) = 45, with the centre at 49. Insert's
                // arrow commands rely on this: a press replayed at 36 + 9 gives 9 * round(41 / 9)
                // = 45, exactly the next cell.
                X = 9 * (int)Math.Round((double)(e.X - 4) / 9, 0);
                Y = 9 * (int)Math.Round((double)(e.Y - 4) / 9, 0);
                tpb.Location = new Point(X, Y);
                tpb.Image = bmp;
                panel1.Controls.Add(tpb);
                tpb.BringToFront();
                inPic = false;
                // PicDraw with no bitmap only refreshes the sheet size, which now includes the
                // cursor.
                PicDraw(null, picNum, true);
                timer1.Enabled = true;
                // Only real presses start a rubber band from the cursor centre. They also set the
                // selection to the block under the press point, or clear it when there is none.
                if (sender != null)
                {
                    pnt.X = X + 4;
                    pnt.Y = Y + 4;
                    pressed = true;
                    panel1.Controls.Add(pbGrid[0]);
                    panel1.Controls.Add(pbGrid[1]);
                    panel1.Controls.Add(pbGrid[2]);
                    panel1.Controls.Add(pbGrid[3]);
                    pbGrid[0].BringToFront();
                    pbGrid[1].BringToFront();
                    pbGrid[2].BringToFront();
                    pbGrid[3].BringToFront();
                    SelArPic(new Point(e.X, e.Y), new Point(e.X, e.Y));
                }
            }
        }
	
        /// <summary>
        /// The rubber band's edges follow the rectangle from the press point pnt to the mouse.
        /// </summary>
        private void panel1_MouseMove(object sender, MouseEventArgs e)
        {
            // The +1 makes the rectangle include the far pixel, so a band that starts and ends on
            // the same point is still 1×1.
            if (!pressed) return;
            tpnt = new Point(e.X, e.Y);
            Rectangle r = Rectangle.FromLTRB(Math.Min(pnt.X, tpnt.X), Math.Min(pnt.Y, tpnt.Y), Math.Max(pnt.X, tpnt.X) + 1, Math.Max(pnt.Y, tpnt.Y) + 1);
            pbGrid[0].Bounds = new Rectangle(r.Left, r.Top, r.Width, 1);
            pbGrid[1].Bounds = new Rectangle(r.Left, r.Bottom - 1, r.Width, 1);
            pbGrid[2].Bounds = new Rectangle(r.Left, r.Top, 1, r.Height);
            pbGrid[3].Bounds = new Rectangle(r.Right - 1, r.Top, 1, r.Height);
        }

        /// <summary>
        /// On release after a drag, what the rectangle overlaps is selected; the edges go.
        /// </summary>
        private void panel1_MouseUp(object sender, MouseEventArgs e)
        {
            if (!pressed) return;
            pressed = false;
            for (int i = 0; i < pbGrid.Length; i++)
            {
                panel1.Controls.Remove(pbGrid[i]);
                pbGrid[i].Size = new Size(0, 0);
            }
            // A release more than 2 pixels from the cursor centre on either axis counts as a band
            // and replaces the selection. A smaller movement keeps the selection set by the press.
            if (Math.Abs(e.X - pnt.X) > 2 || Math.Abs(e.Y - pnt.Y) > 2)
                SelArPic(new Point(Math.Min(pnt.X, e.X), Math.Min(pnt.Y, e.Y)), new Point(Math.Max(pnt.X, e.X), Math.Max(pnt.Y, e.Y)));
        }

	    /// <summary>
	    /// Adds a block at x,y from a saved string and renders it inside the 3-pixel white margin.
	    /// With outside false, the block is marked selected with a gray frame, so pasted blocks
	    /// arrive selected together; with outside true it stays plain.
	    /// </summary>
	    public void OnlyFileOpener(string value, int x, int y, ElType elt, bool outside)
        {
            ElementsAdd(x, y, elt);
            EndVision ev = els[picNum].Init(value);
            els[picNum].equation = ev.equ;
            Bitmap roundingframe = new Bitmap(ev.bmp.Width + 6, ev.bmp.Height + 6);
            g = Graphics.FromImage(roundingframe);
            g.FillRectangle(new SolidBrush(Color.White), 0, 0, roundingframe.Width, roundingframe.Height);
            g.DrawImage(ev.bmp, 3, 3);
            if (!outside)
            {
                els[picNum].select = true;
                g.DrawRectangle(new Pen(Color.Gray), 1, 1, roundingframe.Width - 3, roundingframe.Height - 3);
            }
            els[picNum].Size = new Size(ev.bmp.Width + 6, ev.bmp.Height + 6);
            els[picNum].Image = roundingframe;
        }
	
	    /// <summary>
	    /// Serialises blocks as records. Each record is control character 3 followed by nine fields
	    /// separated by control character 22: type, equation, x, y, font height and four ARGB
	    /// colours. With outside true every block is written at its absolute position; with false
	    /// only the selection is written, relative to its top-left corner.
	    /// </summary>
	    public string SaveCanvas(bool outside)
	    {
		    // An empty sheet holds one null slot and writes no records.
		    if (els[0] == null) return "";
		    // t starts at the current block's position; COPY and CUT call IsSelected first, which
		    // makes that block a selected one. Example: selected blocks at (36,90) and (72,54)
		    // give t = (36,54) and saved positions (0,36) and (36,0).
		    Point t = els[picNum].Location;
		    if (!outside)
		    {
			    for (int i = 0; i < els.Length; i++) if (els[i].select)
			    {
				    if (els[i].Location.X < t.X) t.X = els[i].Location.X;
				    if (els[i].Location.Y < t.Y) t.Y = els[i].Location.Y;
			    }
		    }
		    else t = new Point(0,0);
		    string report = "";
		    string delim = "\x16";
		    for (int i = 0; i < els.Length; i++)
		    {
			    if (!outside && !els[i].select) continue;
			    string type = "";
			    if (els[i].et == ElType.Equ) type = "equ";
			    else if (els[i].et == ElType.Txt) type = "txt";
			    else if (els[i].et == ElType.Gra) type = "gra";
			    // A text block keeps its own size and colours in txt.
			    int fh = els[i].et == ElType.Txt ? els[i].txt.FontHeight : els[i].vis.FontHeight;
			    Color[] c = els[i].et == ElType.Txt ? els[i].txt.clr : els[i].vis.clr;
			    // OpenCanvas accepts a record only when it has exactly nine fields, so the field
			    // order and count here must match it.
			    report += "\x03" + type + delim + els[i].equation + delim + Convert.ToString(els[i].Location.X - t.X) + delim + Convert.ToString(els[i].Location.Y - t.Y) + delim + fh.ToString() + delim + c[0].ToArgb() + delim + c[1].ToArgb() + delim + c[2].ToArgb() + delim + c[3].ToArgb();
		    }
		    return report;
	    }
	    
	    /// <summary>
	    /// Rebuilds blocks from a report, offset by the cursor position. With outside true the
	    /// report is a whole document, and the cursor moves to (0,0) first so positions stay
	    /// absolute. With false the report is a paste at the cursor.
	    /// </summary>
	    public void OpenCanvas(string report, bool outside)
	    {
		    // OnlyFileOpener reads fontsize and clr, which each record overwrites; both are
		    // restored at the end.
		    int tmpsize = fontsize;
		    Color[] tmpclr = clr;
		    hScrollBar1.Refresh();
		    vScrollBar1.Refresh();
		    // A replayed press at (1,1) snaps the cursor to 9 * round(-3 / 9) = 0.
		    if (outside) panel1_MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            // For a document, the two characters starting at index 2 are read as a number. 35 or
            // more selects the control-character record format; lower values select the line
            // formats below. Pastes always use the record format.
            if ((outside && Convert.ToInt16(report.Substring(2, 2)) >= 35) || !outside)
            {
                string[] records = report.Split('\u0003');
                for (int i = 0; i < records.Length; i++)
                {
                    string[] str = records[i].Split('\u0016');
                    if (str.Length == 9) 
                        if (str[0] == "equ") 
                        {
						    // Rewrites the function names dif, Tr and simplify to diff, tr and
						    // expand, the spellings used in the Type tables.
						    str[1] = str[1].Replace("dif{","diff{");
						    str[1] = str[1].Replace("Tr{","tr{");
						    str[1] = str[1].Replace("simplify{","expand{");
                            fontsize = Convert.ToInt16(str[4]);
                            clr = new Color[] { Color.FromArgb(Convert.ToInt32(str[5])), Color.FromArgb(Convert.ToInt32(str[6])), Color.FromArgb(Convert.ToInt32(str[7])), Color.FromArgb(Convert.ToInt32(str[8])) };
                            OnlyFileOpener(str[1], Convert.ToInt16(str[2]) + tpb.Location.X, Convert.ToInt16(str[3]) + tpb.Location.Y, ElType.Equ, outside);
                            canvas.Refresh();
                        }
                        else if (str[0] == "txt")
                        {
                            fontsize = Convert.ToInt16(str[4]);
                            clr = new Color[] { Color.FromArgb(Convert.ToInt32(str[5])), Color.FromArgb(Convert.ToInt32(str[6])), Color.FromArgb(Convert.ToInt32(str[7])), Color.FromArgb(Convert.ToInt32(str[8])) };
                            OnlyFileOpener(str[1], Convert.ToInt16(str[2]) + tpb.Location.X, Convert.ToInt16(str[3]) + tpb.Location.Y, ElType.Txt, outside);
                            canvas.Refresh();
                        }
                }
            }
            else
            {
                // Line formats hold one block per line with nine tab-separated fields. A line that
                // does not split into nine fields on tabs is tried with spaces, and in that case
                // only equation blocks are read.
                string[] lines = report.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    string[] str = lines[i].Split('\t');
                    if (str.Length == 9)
                    {
                        if (str[0] == "equ")
                        {
                            fontsize = Convert.ToInt16(str[4]);
                            clr = new Color[] { Color.FromArgb(Convert.ToInt32(str[5])), Color.FromArgb(Convert.ToInt32(str[6])), Color.FromArgb(Convert.ToInt32(str[7])), Color.FromArgb(Convert.ToInt32(str[8])) };
                            OnlyFileOpener(str[1], Convert.ToInt16(str[2]) + tpb.Location.X, Convert.ToInt16(str[3]) + tpb.Location.Y, ElType.Equ, outside);
                            canvas.Refresh();
                        }
                        else if (str[0] == "txt")
                        {
                            fontsize = Convert.ToInt16(str[4]);
                            clr = new Color[] { Color.FromArgb(Convert.ToInt32(str[5])), Color.FromArgb(Convert.ToInt32(str[6])), Color.FromArgb(Convert.ToInt32(str[7])), Color.FromArgb(Convert.ToInt32(str[8])) };
                            OnlyFileOpener(str[1], Convert.ToInt16(str[2]) + tpb.Location.X, Convert.ToInt16(str[3]) + tpb.Location.Y, ElType.Txt, outside);
                            canvas.Refresh();
                        }
                    }
                    else
                    {
                        str = lines[i].Split(' ');
                        if (str.Length == 9)
                        {
                            if (str[0] == "equ")
                            {
                                fontsize = Convert.ToInt16(str[4]);
                                clr = new Color[] { Color.FromArgb(Convert.ToInt32(str[5])), Color.FromArgb(Convert.ToInt32(str[6])), Color.FromArgb(Convert.ToInt32(str[7])), Color.FromArgb(Convert.ToInt32(str[8])) };
                                OnlyFileOpener(str[1], Convert.ToInt16(str[2]) + tpb.Location.X, Convert.ToInt16(str[3]) + tpb.Location.Y, ElType.Equ, outside);
                                canvas.Refresh();
                            }
                        }
                    }
                }
            }
            // Resizes the sheet to fit the loaded blocks and returns to cursor mode.
            Point pr = PictureMax();
            hScrollBar1.Maximum = Width + pr.X;
            vScrollBar1.Maximum = Height + pr.Y;
            hScrollBar1.LargeChange = hScrollBar1.Width;
            vScrollBar1.LargeChange = vScrollBar1.Height;
            panel1.Size = new Size(Width + pr.X, Height + pr.Y);
            tpb.BringToFront();
		    inPic = false;
		    fontsize = tmpsize;
		    clr = tmpclr;
	    }
	    /// <summary>
	    /// Names seven standard colours for HTML; any other ARGB value falls back to Black.
	    /// </summary>
	    private string FromDec(int argb)
        {
            if (argb == Color.Black.ToArgb()) return "Black";
            else if (argb == Color.White.ToArgb()) return "White";
            else if (argb == Color.Red.ToArgb()) return "Red";
            else if (argb == Color.Green.ToArgb()) return "Green";
            else if (argb == Color.Blue.ToArgb()) return "Blue";
            else if (argb == Color.Yellow.ToArgb()) return "Yellow";
            else if (argb == Color.Gray.ToArgb()) return "Gray";
            else return "Black";
        }

        /// <summary>
        /// Writes the sheet as an HTML page. Each equation is saved as a bitmap in a folder beside
        /// the page, and each text block becomes positioned text. Any exception closes the file and
        /// shows Lang[78].
        /// </summary>
        public void ExportHTML()
        {
            System.IO.FileStream fs = null;
            System.IO.StreamWriter sw = null;
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "HTML files|*.htm";
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    fs = System.IO.File.Open(sfd.FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    if (fs != null)
                    {
                        string[] strs = sfd.FileName.Split('\\', '/');
                        // Cuts the last four characters, the .htm extension, from the file name,
                        // and creates a folder with that name next to the page for the bitmaps.
                        string cutname = strs[strs.Length - 1].Remove(strs[strs.Length - 1].Length - 4, 4);
                        string path = sfd.FileName.Remove(sfd.FileName.Length - (4 + cutname.Length), 4 + cutname.Length) + @"\" + cutname + @"\";
                        System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(path);
                        sw = new System.IO.StreamWriter(fs);
                        // The page header takes its charset from Lang[79] and its generator and
                        // program names from Lang[74] and Lang[80].
                        sw.WriteLine("<html><head><title>" + cutname + "</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=" + Lang[79] + "\"><meta name=Generator content=\"" + Lang[74] + "\"><meta name=ProgID content=\"" + Lang[80] + "\"></head><body>");

                        // Indexes are bubble-sorted into reading order, top to bottom and then
                        // left to right, so the HTML follows the layout.
                        int[] num = new int[els.Length];
                        for (int i = 0; i < num.Length; i++) num[i] = i;
                        for (int i = 0; i < num.Length; i++)
                        {
                            for (int j = 1; j < num.Length; j++)
                                if (els[num[j]].Location.Y < els[num[j - 1]].Location.Y ||
                                    els[num[j]].Location.Y == els[num[j - 1]].Location.Y &&
                                    els[num[j]].Location.X < els[num[j - 1]].Location.X)
                                {
                                    int dt = num[j - 1];
                                    num[j - 1] = num[j];
                                    num[j] = dt;
                                }
                        }

                        // Equations are written as absolutely positioned images named
                        // cutname_i.bmp, where i is the sorted position, with the HTML-encoded
                        // equation string as alt text. Text blocks use their font height in
                        // points, with clr[2] as background and clr[0] as text colour through
                        // FromDec, and each carriage return becomes a BR line break.
                        for (int i = 0; i < num.Length; i++)
                            if (els[num[i]].et == ElType.Equ)
                            {
                                string filename = cutname + "_" + i.ToString() + ".bmp";
                                string pathname = path + filename;
                                BitmapSaver.SaveBitmapToFile(els[num[i]].Image, pathname);
                                sw.WriteLine("<div style=\"position:absolute;left:" + els[num[i]].Location.X + ";top:" + els[num[i]].Location.Y + "\"><img src=\"" + cutname + "\\" + filename + "\" width=\"" + els[num[i]].Image.Width.ToString() + "\" height=\"" + els[num[i]].Image.Height.ToString() + "\" alt=\"" + System.Net.WebUtility.HtmlEncode(els[num[i]].equation) + "\"></div>");
                            }
                            else if (els[num[i]].et == ElType.Txt)
                                sw.WriteLine("<div style=\"position:absolute;left:" + els[num[i]].Location.X + ";top:" + els[num[i]].Location.Y + ";width:" + els[num[i]].Width + "\"><font face=\"Courier New,Courier,mono\" style=\"font-size:" + els[num[i]].txt.FontHeight + "pt;background-color:" + FromDec(els[num[i]].txt.clr[2].ToArgb()) + ";font-family:\"Courier New\",Courier,mono;\" color=\"" + FromDec(els[num[i]].txt.clr[0].ToArgb()) + "\">" + System.Net.WebUtility.HtmlEncode(els[num[i]].equation).Replace("\r", " <BR>") + "</font></div>");
                        sw.WriteLine("</body></html>");
                        sw.Flush();
                        fs.Close();
                    }
                }
            }
            catch { if (fs != null) fs.Close(); MessageBox.Show(Lang[78]); }
            Cursor.Current = Cursors.Default;
        }
    }
}
