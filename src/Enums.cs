namespace BelreRex
{
    /// <summary>
    /// Kind of a token: number or name, operator sign, function name, bracket, or ";".
    /// </summary>
    public enum EquType { Operand, Operator, Function, Bracket, Other }

    /// <summary>
    /// Answer as a decimal, as an exact fraction, or as a fraction while its denominator is short.
    /// </summary>
    public enum FractionType { None, Fraction, Auto }

    /// <summary>
    /// Which members of a set of roots are kept.
    /// </summary>
    public enum AnswerType { All, Real, Imaginary, Single }

    public enum CornerType { Rad, Deg }

    public enum ElType { Equ, Txt, Gra }

    /// <summary>
    /// Unique drops the members of a set that repeat an earlier one.
    /// </summary>
    public enum SysSettings { None, Unique }

    /// <summary>
    /// Standard clipboard format ids.
    /// </summary>
    public enum ClipboardFormats
    {
        Text = 1, Bitmap = 2, SymbolicLink = 4, Dif = 5, Tiff = 6, OemText = 7,
        Dib = 8, Palette = 9, PenData = 10, Riff = 11, WaveAudio = 12, UnicodeText = 13
    }
}
