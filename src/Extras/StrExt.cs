/*
 * Returns the text before the first Environment.NewLine, trimmed, or the whole string trimmed when
 * no newline occurs.
 */
using System;
using System.Linq;

namespace dentatsukun.Extras
{
    public static class StrExt
    {
        public static string GetFirstLine(this string self) =>
            self.Split(new[] { Environment.NewLine }, StringSplitOptions.None).FirstOrDefault()?.Trim();
    }
}
