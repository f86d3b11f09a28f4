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
		private void NewVis(EquImage value, int num)
		{
		}
		private void InsertManager(string insert)
		{
		}
	}
}
