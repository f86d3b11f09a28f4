/*
 * Reports whether every character is a digit, the separator, or 'i'; an empty string passes.
 */
using System;

namespace BelreRex
{
	public class IsNumber
	{
	    public IsNumber()	{	}
	    public static bool Check(String value)
	    {
	        for (int i = 0; i < value.Length; i++)
	            if (!(Char.IsNumber(value[i]) || (value[i] == CanvasControl.sep) || (value[i] == 'i'))) return false;
	        return true;
	    }
	}
}
