/*
 * Exposes one shared width of 150, as text or as an integer.
 */
namespace MibeTro
{
    public class CParam
    {

        /// <summary>
        /// Both accessors read this field.
        /// </summary>
        static int WidthTextBlok=150;


        public static string CParam_width()
        {
            return  WidthTextBlok.ToString();
        }

        public static int CParam_widths
        {
            get {return WidthTextBlok; }
        }
    }
}
