/*
 * Offers static short and long message calls that take only the text to show.
 */
namespace ObreRel.UiCustom
{
    public static class Toast
    {
        public static void ShortMessage(string message)
        {
        }

        public static void LongMessage(string message)
        {
        }
    }
}
