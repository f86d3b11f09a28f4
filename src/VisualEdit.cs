/*
 * Edits a formula held as a token array (equation) with a cursor (watch) and a selection (sel),
 * working through its flat text. watch is a token index plus a position: the index of the
 * character before the cursor inside an operand, -1 at a token's start, and -2 or lower inside a
 * function name. Offset turns watch into a text position and Map turns a position back into watch.
 * Each edit builds new text and passes it to Apply, which re-tokenizes it, runs Repair and maps
 * the cursor into the repaired text. Starts, Match and Primary supply offsets, bracket pairs and
 * operand starts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelreRex
{
	public partial class Visual
	{
		private const string Ops= "+-*/^:±%†$=—";
		private static bool IsOp(string s) { return s.Length == 1 && Ops.IndexOf(s) > -1; }
		private static bool IsOpen(string s) { return s == "(" || s == "{"; }
		private static bool IsClose(string s) { return s == ")" || s == "}"; }
		/// <summary>
		/// Имя функции - операнд перед скобкой
		/// </summary>
		private static bool IsFn(string[] t, int k)
		{
			return k >= 0 && k+ 1 < t.Length && !IsOp(t[k]) && !IsOpen(t[k]) && !IsClose(t[k])
				&& t[k] != ";" && t[k] != "!" && IsOpen(t[k+1]);
		}
		/// <summary>
		/// Операнд, в котором стоит курсор и который правится по буквам
		/// </summary>
		private static bool Editable(string[] t, int k)
		{
			return k >= 0 && k < t.Length && !IsOp(t[k]) && !IsOpen(t[k]) && !IsClose(t[k])
				&& t[k] != ";" && t[k] != "!" && t[k] != "@" && !IsFn(t, k);
		}
		/// <summary>
		/// Курсор внутри имени функции: за буквой -w[1]-2
		/// </summary>
		private static bool InName(string[] t, int[] w)
		{
			return w[1] < -1 && IsFn(t, w[0]);
		}
		private static int[] Starts(string[] t)
		{
			// Prefix sums of token lengths: st[k] is where token k starts and st[t.Length] is the
			// full text length.
			int[] st= new int[t.Length+ 1];
			for(int k= 0; k < t.Length; k++) st[k+1]= st[k]+ t[k].Length;
			return st;
		}
		/// <summary>
		/// Парная скобка
		/// </summary>
		private static int Match(string[] t, int k)
		{
			// Depth starts at 0 and changes by one at every bracket, so it first returns to 0 at
			// the partner; with no partner the last or first index is returned.
			int d= 0, step= IsOpen(t[k])? 1 : -1;
			for(int j= k; j >= 0 && j < t.Length; j+= step)
			{
				if(IsOpen(t[j])) d+= step;
				else if(IsClose(t[j])) d-= step;
				if(d == 0) return j;
			}
			return step > 0? t.Length- 1 : 0;
		}
		/// <summary>
		/// Начало операнда, который кончается на e, со степенями и дробями перед ним
		/// </summary>
		private static int Primary(string[] t, int e)
		{
			int b= e;
			// For example, in a ^ ( b ) with e = 4, Match gives 2; the "^" at 1 then extends the
			// start to Primary(t, 0), which is 0.
			if(t[e] == "!" && e > 0) b= Primary(t, e- 1);
			else if(IsClose(t[e])) { b= Match(t, e); if(IsFn(t, b- 1)) b--; }
			if(b > 1 && (t[b-1] == "^" || t[b-1] == "/")) b= Primary(t, b- 2);
			return b;
		}
		/// <summary>
		/// Позиция курсора в тексте по watch
		/// </summary>
		private static int Offset(string[] t, int[] w)
		{
			int[] st= Starts(t);
			if(w[0] < 0 || w[0] >= t.Length) return st[t.Length];
			// The character index becomes the gap after it, clamped to the token: "abc" at 5 with
			// w[1] = 1 gives 7.
			if(Editable(t, w[0])) return st[w[0]]+ Math.Max(0, Math.Min(w[1]+ 1, t[w[0]].Length));
			// This inverts Map: w[1] = -3 gives st + 2, which is after the second letter of the
			// name.
			if(InName(t, w)) return st[w[0]]- w[1]- 1;
			if(w[1] < 0) return st[w[0]];
			if(IsFn(t, w[0])) return st[Match(t, w[0]+ 1)+ 1];
			if(IsOpen(t[w[0]])) return st[Match(t, w[0])+ 1];
			// После дроби или степени - за скобкой правой стороны
			if((t[w[0]] == "^" || t[w[0]] == "/") && w[0]+ 1 < t.Length && IsOpen(t[w[0]+1])) return st[Match(t, w[0]+ 1)+ 1];
			return st[w[0]+ 1];
		}
		/// <summary>
		/// watch по позиции в тексте: внутри операнда или имени функции, иначе у видимого знака или функции
		/// </summary>
		private static int[] Map(string[] t, int k, int depth)
		{
			int[] st= Starts(t);
			int t1= -1, t2= -1;
			for(int j= 0; j < t.Length; j++)
			{
				// t1 is the token that ends at or contains k, seen from the left; t2 is the first
				// token that starts at or contains k. Empty tokens match neither.
				if(st[j] < k && k <= st[j+1]) t1= j;
				if(st[j] <= k && k < st[j+1] && t2 < 0) t2= j;
			}
			if(Editable(t, t1)) return new int[2] { t1, k- 1- st[t1] };
			if(IsFn(t, t1) && k < st[t1+1]) return new int[2] { t1, st[t1]- k- 1 };
			if(Editable(t, t2)) return new int[2] { t2, -1 };
			// Positions next to brackets or signs are resolved toward a nearby construct or
			// operand, one step at a time. The depth limit stops the search after 20 steps.
			if(depth < 20)
			{
				if(t1 > -1 && IsClose(t[t1]))
				{
					int o= Match(t, t1);
					if(IsFn(t, o- 1)) return new int[2] { o- 1, 0 };
					if(t[o] == "(") return new int[2] { o, 0 };
					if(o > 0 && (t[o-1] == "^" || t[o-1] == "/")) return new int[2] { o- 1, 0 };
					return Map(t, k- 1, depth+ 1);
				}
				if(t2 > -1 && (IsFn(t, t2) || t[t2] == "(")) return new int[2] { t2, -1 };
				if(t2 > -1 && IsFn(t, t2- 1)) return new int[2] { t2- 1, -1 };
				if(k < st[t.Length]) return Map(t, k+ 1, depth+ 1);
			}
			return new int[2] { Math.Max(t1, t2), 0 };
		}
		/// <summary>
		/// Недостающие операнды - "#", недостающие знаки - "$", ";" только в скобках функции,
		/// скобки парные
		/// </summary>
		private static string[] Repair(string[] t)
		{
			List<string> r= new List<string>();
			List<string> open= new List<string>();
			// expect is true while an operand is needed; fn marks the token just added as a
			// function name, so the bracket after it gets no "$".
			bool expect= true, fn= false;
			for(int q= 0; q < t.Length; q++)
			{
				string s= t[q];
				if(s == "") continue;
				if(IsOpen(s))
				{
					if(!expect && !fn) r.Add("$");
					// Function brackets are stacked with an "f" prefix so that ";" is kept only
					// directly inside them.
					open.Add((fn? "f" : "")+ s); r.Add(s); expect= true; fn= false;
				}
				else if(IsClose(s))
				{
					if(open.Count == 0) continue;
					if(expect) r.Add("#");
					string o= open[open.Count- 1]; open.RemoveAt(open.Count- 1);
					// The closer is rebuilt from its opener's kind, so "(a}" comes out as "(a)".
					r.Add(o.EndsWith("(")? ")" : "}"); expect= false;
				}
				else if(s == ";")
				{
					if(open.Count == 0 || !open[open.Count- 1].StartsWith("f")) continue;
					if(expect) r.Add("#");
					r.Add(s); expect= true;
				}
				else if(IsOp(s) || s == "!")
				{
					if(expect) r.Add("#");
					// "!" is postfix, so no operand is expected after it. For example, ["+"]
					// becomes # + #, and ["a","b"] becomes a $ b.
					r.Add(s); expect= s != "!";
				}
				else
				{
					if(!expect) r.Add("$");
					fn= IsFn(t, q);
					r.Add(s); expect= fn;
				}
			}
			if(expect) r.Add("#");
			// Brackets still open are closed in reverse order.
			for(int q= open.Count- 1; q >= 0; q--) r.Add(open[q].EndsWith("(")? ")" : "}");
			return r.ToArray();
		}
		/// <summary>
		/// Разбивка правленого текста, починка и курсор на позиции k текста
		/// </summary>
		private void Apply(string text, int k)
		{
			if(text.Trim() == "") { text= "#"; k= 0; }
			equation= Repair(StringModifier(text));
			string f= string.Concat(equation);
			// Сопоставление: починка только вставляет "@", "#", "$" и скобки и убирает лишнее
			int i= 0, j= 0, jk= -1;
			// Two-pointer walk: equal characters advance both strings, and CanvasControl.sep
			// matches either '.' or ','. Characters only in f are skipped in f, and characters
			// dropped from text are skipped in text. jk records where text position k lands in f.
			while(i < text.Length || j < f.Length)
			{
				if(i == k && jk < 0) jk= j;
				if(i < text.Length && j < f.Length && (text[i] == f[j] || f[j] == CanvasControl.sep && (text[i] == '.' || text[i] == ',')))
				{ i++; j++; }
				else if(j < f.Length && "@#$)}".IndexOf(f[j]) > -1) j++;
				else if(i < text.Length) i++;
				else j++;
			}
			watch= Map(equation, jk < 0? f.Length : jk, 0);
			strng= f;
		}
		/// <summary>
		/// "#" уходит вместе со своим знаком, ";" или пустой функцией
		/// </summary>
		private void RemoveHash(string text, int[] st, int t)
		{
			string[] e= equation;
			int a= t, b= t;
			// A "#" after a sign goes with the sign, and with the "@" before it. Alone inside
			// brackets, the "#" goes with the brackets and the function name.
			if(t > 0 && IsOp(e[t-1])) { a= (t > 1 && e[t-2] == "@")? t- 2 : t- 1; }
			else if(t > 0 && e[t-1] == ";") a= t- 1;
			else if(t > 0 && IsOpen(e[t-1]) && t+ 1 < e.Length && IsClose(e[t+1]))
			{ a= IsFn(e, t- 2)? t- 2 : t- 1; b= t+ 1; }
			else if(t+ 1 < e.Length && IsOp(e[t+1])) b= t+ 1;
			Apply(text.Remove(st[a], st[b+1]- st[a]), st[a]);
		}
		/// <summary>
		/// Правка выражения вводом insert: символы, знаки, выражения, команды курсора,
		/// буфера обмена, отмены и растягивания
		/// </summary>
		private void InsertManager(string insert)
		{
			string text= string.Concat(equation);
			strng= text;
			if(insert == "") return;
			bool edit= insert != "UNDO" && insert != "REDO";
			if(edit) undo= false;
			// Normalizing through Offset and Map gives a canonical watch, whatever form the stored
			// one has.
			if(ur == 0) UndoRedo();
			int[] st= Starts(equation);
			int k= Offset(equation, watch);
			int[] w= Map(equation, k, 0);
			int t= w[0];
			bool hash= t > -1 && t < equation.Length && equation[t] == "#";
			int s0= -1, s1= -1;
			// The selected tokens become a half-open text range; sel[1] is clamped to the last
			// token.
			if(sel[0] > -1 && sel[1] >= sel[0] && sel[0] < equation.Length)
			{ s0= st[sel[0]]; s1= st[Math.Min(sel[1], equation.Length- 1)+ 1]; }
			// Копирование оставляет выделение
			if(insert != "COPY") sel= new int[2] { -1, -1 };
			if(insert == "UNDO" || insert == "REDO")
			{
				Undos u= null;
				// For example, with ur = 3, UNDO sets ur to 2 and restores undoredo[1]; REDO reads
				// undoredo[ur] and then increments ur. These branches return early, so UndoRedo at
				// the end runs only for edits.
				if(insert == "UNDO" && ur > 1) u= undoredo[--ur- 1];
				else if(insert == "REDO" && ur < ur2) u= undoredo[ur++];
				if(u != null)
				{
					// The restored text is split by StringModifier only; Repair is not run on it.
					strng= u.equ; equation= StringModifier(u.equ);
					watch= new int[2] { u.watch[0], u.watch[1] };
				}
				undo= true;
				return;
			}
			if(insert == "COPY" || insert == "CUT")
			{
				if(s0 < 0) return;
				Clipboard.SetText("_SM_"+ text.Substring(s0, s1- s0));
				if(insert == "CUT") Apply(text.Remove(s0, s1- s0), s0);
			}
			else if(drag && inside != "" && watch[0] > -1 && watch[0]+ 1 < equation.Length)
			{
				// Растягивание: шаблон вместо конструкции под курсором, курсор на её имени
				int name= watch[0], end= st[Match(equation, name+ 1)+ 1];
				Apply(text.Remove(st[name], end- st[name]).Insert(st[name], insert), st[name]);
				watch= new int[2] { name, 0 };
				drag= false;
			}
			else if(insert == CanvasControl.Type[(int)Type.Line])
				Apply(insert+ "{#;#;#;#;#;63;63;0;1}", insert.Length+ 1);
			else if(insert.StartsWith("=") || insert.StartsWith("—"))
			{
				// Ответ не ставит курсор, если его не было
				bool none= watch[0] < 0;
				Apply(text+ insert, k);
				if(none) watch= new int[2] { -1, -1 };
			}
			else if(insert == "LEFT" || insert == "RIGHT")
			{
				int d= (insert == "LEFT")? -1 : 1;
				// Вправо из имени функции - как от его начала
				int[] from= (d > 0 && InName(equation, w))? new int[2] { w[0], -1 } : w;
				for(int j= k+ d; j >= 0 && j <= text.Length; j+= d)
				{
					int[] m= Map(equation, j, 0);
					// Скрытые поля и буквы имени функции проходятся
					bool hidden= m[0] > -1 && m[0] < equ.Length && equ[m[0]] != null && !equ[m[0]].visible;
					if((m[0] != from[0] || m[1] != from[1]) && !hidden && !InName(equation, m)) { watch= m; break; }
				}
			}
			else if(insert == "UP" || insert == "DOWN")
			{
				// К ближайшему операнду, нарисованному выше или ниже
				MemEqu c= (t > -1 && t < equ.Length)? equ[t] : null;
				int best= -1, cost= int.MaxValue;
				for(int j= 0; c != null && j < equation.Length; j++)
					if(equ[j] != null && equ[j].visible && Editable(equation, j))
					{
						int dy= (insert == "UP")? c.absY- (equ[j].absY+ equ[j].height) : equ[j].absY- (c.absY+ c.height);
						int dx= Math.Abs(equ[j].absX+ equ[j].width/2- c.absX- c.width/2);
						// The vertical gap dominates: dy 4 with dx 30 costs 4030 and beats dy 5
						// with dx 0 (5000). dy may be -1, which allows one pixel of overlap.
						if(dy >= -1 && dy* 1000+ dx < cost) { cost= dy* 1000+ dx; best= j; }
					}
				// The cursor goes to the end of the chosen operand.
				if(best > -1) watch= new int[2] { best, equation[best].Length- 1 };
			}
			else if(insert == "BACK" || insert == "DELETE")
			{
				bool back= insert == "BACK";
				if(s0 > -1) Apply(text.Remove(s0, s1- s0), s0);
				else if(hash) RemoveHash(text, st, t);
				else
				{
					int ch= back? k- 1 : k;
					int u= -1;
					// u is the token holding the character to delete: the one before the cursor
					// for BACK, the one after it for DELETE.
					for(int j= 0; j < equation.Length; j++) if(st[j] <= ch && ch < st[j+1]) u= j;
					if(u < 0) { }
					else if(Editable(equation, u) || u == t && InName(equation, w)) Apply(text.Remove(ch, 1), ch);
					else if(IsOp(equation[u]) || equation[u] == ";" || equation[u] == "!")
					{
						// Знак уходит вместе с "#" после него и "@" перед ним
						int a= (u > 0 && equation[u-1] == "@")? u- 1 : u;
						int b= (u+ 1 < equation.Length && equation[u+1] == "#")? u+ 1 : u;
						Apply(text.Remove(st[a], st[b+1]- st[a]), st[a]);
					}
					else
					{
						// Скобки не стираются: пустая функция уходит целиком, иначе курсор проходит
						int o= IsFn(equation, u)? u+ 1 : IsOpen(equation[u])? u : Match(equation, u);
						int a= IsFn(equation, o- 1)? o- 1 : o, c= Match(equation, o);
						if(c == o+ 2 && equation[o+1] == "#") Apply(text.Remove(st[a], st[c+1]- st[a]), st[a]);
						else watch= Map(equation, back? (IsClose(equation[u])? st[u] : st[a]) : (IsClose(equation[u])? st[u+1] : st[o+1]), 0);
					}
				}
			}
			else if(insert == ")" || insert == "}")
			{
				// Выход из скобок, в которых стоит курсор
				int d= 0;
				// Depth starts after the cursor's token, skipping it if it is an opener; the first
				// closer with no partner is the one left.
				for(int j= Math.Max(t, 0)+ (IsOpen(equation[Math.Max(t, 0)])? 1 : 0); j < equation.Length; j++)
				{
					if(IsOpen(equation[j])) d++;
					else if(IsClose(equation[j]) && d-- == 0) { watch= Map(equation, st[j+1], 0); break; }
				}
			}
			else
			{
				string ins= insert;
				if(IsOpen(insert)) ins= insert+ ((insert == "(")? ")" : "}");
				// Курсор за вставкой, в скобках или на первом "#" шаблона
				int c= (ins.Length > 1 && ins.IndexOf('#') > -1)? ins.IndexOf('#') : IsOpen(insert)? 1 : ins.Length;
				if(s0 > -1) Apply(text.Remove(s0, s1- s0).Insert(s0, ins), s0+ c);
				else if(IsOp(insert) || insert == "!")
				{
					bool frac= insert == "/" || insert == "^";
					string prev= (t > 0)? equation[t-1] : "(";
					// A "#" that starts a group, argument or answer takes a unary sign in its
					// place.
					if(hash && (insert == "-" || insert == "±" || insert == "%") && (IsOpen(prev) || prev == ";" || prev == "=" || prev == "—"))
						Apply(text.Remove(st[t], 1).Insert(st[t], insert), st[t]+ 1);
					else if(insert != "!" && (Editable(equation, t) && w[1] > -1 && w[1] < equation[t].Length- 1 || InName(equation, w) && !frac))
					{
						// Знак внутри операнда или имени делит его у курсора, дробь и степень - со скобками вокруг частей
						if(frac) Apply(text.Insert(st[t+1], "}").Insert(k, "}"+ insert+ "{").Insert(st[t], "{"), k+ 4);
						else Apply(text.Insert(k, insert), k+ insert.Length);
					}
					else if(w[1] == -1 && !(frac && hash) && (Editable(equation, t) || IsFn(equation, t) || equation[t] == "("))
						Apply(text.Insert(st[t], insert), st[t]);
					else
					{
						// e is the last token of the operand left of the cursor: the closing
						// bracket of a function or of a fraction or power side, the partner of a
						// "(", or t itself.
						int e= IsFn(equation, t) || (t > -1 && t+ 1 < equation.Length && (equation[t] == "^" || equation[t] == "/") && IsOpen(equation[t+1]))?
							Match(equation, t+ 1) : (t > -1 && equation[t] == "(")? Match(equation, t) : t;
						int at= (e < 0)? text.Length : st[e+1];
						if(frac && e > -1)
						{
							// Дробь и степень - с фигурными скобками вокруг сторон, как их выделяет Drag
							int b= Primary(equation, e);
							// If the left side is already a single bracketed group, only "/{}" is
							// appended.
							if(IsClose(equation[e]) && Match(equation, e) >= b- 1 && Match(equation, e) <= b+ 1)
								Apply(text.Insert(at, insert+ "{}"), at+ 2);
							else Apply(text.Insert(at, "}"+ insert+ "{}").Insert(st[b], "{"), hash? st[b]+ 1 : at+ 4);
						}
						else Apply(text.Insert(at, insert), at+ insert.Length);
					}
				}
				else if(hash) Apply(text.Remove(st[t], 1).Insert(st[t], ins), st[t]+ c);
				else Apply(text.Insert(k, ins), k+ c);
			}
			if(edit) UndoRedo();
		}
	}
}
