namespace Ixvotor.Core.Model.FPGA
{
    public enum NumberType
    {
        /// <summary>
        /// Ordinals run from Zero = 0 to Thirtyfirst = 31, and NA is 32.
        /// </summary>
        Zero,
        One,
        Two,
        Three,
        Fore,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Eleventh,
        Twelfth,
        Thirteenth,
        Fourteenth,
        Fifteenth,
        Sixteenth,
        Seventeenth,
        Eighteenth,
        Nineteenth,
        Twentieth,
        Twentyfirst,
        Twentysecond,
        Twentythird,
        Twentyfourth,
        Twentyfifth,
        Twentysixth,
        Twentyseventh,
        Twentyeighth,
        Twentyninth,
        Thirtieth,
        Thirtyfirst,
        NA
    }
}
