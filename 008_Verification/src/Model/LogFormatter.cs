/*
 * Formats an array as comma-terminated values with a line break after every column items. A column
 * of 0 puts all values on one line, and an empty array returns null.
 */
using Verification.Common;

namespace Verification.Model
{
    class LogFormatter
    {
        public string FormatLog<T>(T[] dataArray,int column)
        {
            int i = 0;
            string retstring = null;
            if (column == 0)
                column = dataArray.Length;
            for (i = 0; i < dataArray.Length; i++)
            {
                retstring += string.Format("{0},", dataArray[i]);
                if (((i + 1) % column) == 0)
                    retstring += "\r\n";
            }
            return retstring;
        }
        


    }
}
