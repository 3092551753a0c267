/*
 * Keeps five display names in registry\name.lst, relative to the working directory, with one name
 * per line. The static constructor creates the registry folder and its subfolders peo0 to peo4
 * before first use. Load replaces the default names "0" to "4" with those from the file, and Save
 * writes them back.
 */
using System;
using System.IO;

namespace Verification.Model
{
    class UserNameCtrl
    {
        const string DIR = "registry";
        const string FILENAME = "name.lst";
        const string PATH = DIR + "\\" + FILENAME;

        static UserNameCtrl()
        {
            Directory.CreateDirectory(DIR);

            for(int i = 0; i < 5; i++)
            {
                Directory.CreateDirectory($"{DIR}\\peo{i}");
            }
        }

        public string[] Names { get; private set; } = new string[5];

        public UserNameCtrl()
        {
            for(int i = 0; i < Names.Length; i++)
            {
                Names[i] = i.ToString();
            }
        }

        public bool Load()
        { 
            // Load returns false on a missing file, fewer than five lines or a read error, and
            // leaves Names as they were; lines past the fifth are ignored.
            if (!File.Exists(PATH))
            {
                return false;
            }

            try
            {
                var lines = File.ReadAllLines(PATH);
                //if data is insufficient, treat as invalid
                if(lines.Length < 5)
                {
                    return false;
                }

                for(int i = 0; i < Names.Length; i++)
                {
                    Names[i] = lines[i].Trim();
                }

                return true;
            }
            catch { return false; }
        }

        public void Save()
        {
            // Exceptions from writing are not caught here.
            File.WriteAllLines(PATH, Names);
        }
    }
}
