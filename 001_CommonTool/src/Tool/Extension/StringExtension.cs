/*
 * Splits a string into lines lazily through a StringReader, which treats "\n", "\r" and "\r\n" as
 * line breaks; an empty string yields no lines.
 */
using System.Collections.Generic;
using System.IO;

namespace CommonTool.Tool.Extension
{
    public static class StringExtension
    {
        public static IEnumerable<string> SplitToLines(this string input)
        {
            // A null input gives an empty sequence instead of throwing.
            if (input == null)
            {
                yield break;
            }

            using (var reader = new StringReader(input))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }
    }
}
