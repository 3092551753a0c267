using System;
using System.Linq;
using System.Windows.Input;

namespace CommonTool.Tool
{
    /// <summary>
    /// Follows typed keys and tells when they spell the password. A wrong key starts over.
    /// </summary>
    public class PasswordChecker
    {
        private readonly Key[] keys;
        private int index;

        public PasswordChecker(string password)
        {
            keys = password.ToUpperInvariant()
                .Select(c => (Key)Enum.Parse(typeof(Key), char.IsDigit(c) ? "D" + c : c.ToString()))
                .ToArray();
        }

        /// <summary>
        /// Returns true on the key that completes the password.
        /// </summary>
        public bool Check(Key key)
        {
            if (key != keys[index])
                index = 0;
            if (key == keys[index])
                index++;
            if (index < keys.Length)
                return false;
            index = 0;
            return true;
        }
    }
}
