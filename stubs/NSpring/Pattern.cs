// Stand-in for the pattern formatting of the NSpring logging library (not served).
using System;
using System.Globalization;
using System.Text;

namespace NSpring.Logging
{
    /// <summary>
    /// Fills the {token} or {token:options} parts of an output pattern or file name: yyyy, mm, dd
    /// (date), h, m, s (24-hour time), ln (level name), msg or message. Options, comma separated:
    /// "uc"/"lc" for upper or lower case, "Nw" to cut or pad the value to N characters. Unknown
    /// tokens are left as written.
    /// </summary>
    internal static class Pattern
    {
        public static string Fill(string pattern, DateTime time, Level level, string msg)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < pattern.Length)
            {
                int open = pattern.IndexOf('{', i);
                int close = open < 0 ? -1 : pattern.IndexOf('}', open);
                if (close < 0)
                {
                    sb.Append(pattern, i, pattern.Length - i);
                    break;
                }
                sb.Append(pattern, i, open - i);
                string token = pattern.Substring(open + 1, close - open - 1);
                string value = Value(token, time, level, msg);
                sb.Append(value ?? pattern.Substring(open, close - open + 1));
                i = close + 1;
            }
            return sb.ToString();
        }

        private static string Value(string token, DateTime time, Level level, string msg)
        {
            string[] parts = token.Split(':');
            string value;
            switch (parts[0].Trim().ToLowerInvariant())
            {
                case "yyyy": value = time.ToString("yyyy", CultureInfo.InvariantCulture); break;
                case "mm": value = time.ToString("MM", CultureInfo.InvariantCulture); break;
                case "dd": value = time.ToString("dd", CultureInfo.InvariantCulture); break;
                case "h": value = time.ToString("HH", CultureInfo.InvariantCulture); break;
                case "m": value = time.ToString("mm", CultureInfo.InvariantCulture); break;
                case "s": value = time.ToString("ss", CultureInfo.InvariantCulture); break;
                case "ln": value = level.ToString(); break;
                case "msg":
                case "message": value = msg ?? ""; break;
                default: return null;
            }
            if (parts.Length > 1)
            {
                foreach (string option in parts[1].Split(','))
                {
                    string o = option.Trim().ToLowerInvariant();
                    int width;
                    if (o == "uc") value = value.ToUpperInvariant();
                    else if (o == "lc") value = value.ToLowerInvariant();
                    else if (o.EndsWith("w") && int.TryParse(o.Substring(0, o.Length - 1), out width))
                        value = value.Length > width ? value.Substring(0, width) : value.PadRight(width);
                }
            }
            return value;
        }
    }
}
