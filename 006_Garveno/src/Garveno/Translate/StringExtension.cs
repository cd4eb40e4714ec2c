/*
 * Prepends addStr and a newline to a string, treating a null string as empty.
 */
namespace Garveno.Translate
{
    public static class StringExtension
    {
        public static string AddTop(this string str, string addStr)
        {
            if (str == null)
            {
                str = "";
            }
            return addStr + "\n" + str;
        }
    }
}
