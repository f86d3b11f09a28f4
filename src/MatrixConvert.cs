namespace BelreRex
{
    public partial class Matrix
    {
        /// <summary>
        /// A number becomes a 1×1 matrix, as an int does.
        /// </summary>
        public static implicit operator Matrix(double value) { return new Matrix(new Complex(value, 0)); }
        public static implicit operator Matrix(Drob value) { return new Matrix(new Complex(value, 0)); }
        public static implicit operator Matrix(Complex value) { return new Matrix(new Complex[,] { { value } }); }
    }
}
