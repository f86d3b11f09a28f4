namespace BelreRex
{
    /// <summary>
    /// One postfix token: its text, kind and operand count.
    /// </summary>
    public class EquImage
    {
        public string equ;
        public EquType type;
        /// <summary>
        /// Количество операндов для которых действует данный оператор или функция
        /// </summary>
        public int rev;

        public EquImage(string equ, EquType type, int rev)
        {
            this.equ = equ;
            this.type = type;
            this.rev = rev;
        }

        /// <summary>
        /// Field copy, so reassigning equ on the copy leaves the source token as is.
        /// </summary>
        public EquImage(EquImage value)
        {
            this.equ = value.equ;
            this.type = value.type;
            this.rev = value.rev;
        }
    }
}
