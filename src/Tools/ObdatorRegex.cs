using System.Text.RegularExpressions;

namespace FirstFloor.ModernUI.App.Tools
{
    public static class ObdatorRegex
    {
        /// <summary>
        /// The text between the first match of startRegex and the next match of endRegex
        /// ("COM3" out of "Name (COM3)"); "" when there is none.
        /// </summary>
        public static string GetMiddleText(string text, string startRegex, string endRegex)
        {
            return Regex.Match(text, "(?<=" + startRegex + ").*?(?=" + endRegex + ")").Value;
        }
    }
}
