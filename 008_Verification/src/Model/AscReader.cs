/*
 * Parses line-based hex register scripts into index-aligned lists of addresses and values, and
 * follows "LD name.asc" lines into files in the same directory. Both public entry points seed a
 * list of open file paths with the root file and pass it to a recursive reader. Each LD adds the
 * child's full path before recursing and removes it afterwards, so a file that loads itself,
 * directly or through a chain, stops instead of recursing forever. Load converts tokens to
 * integers and quietly returns whatever was read before the first rejected line. LoadString keeps
 * tokens as text, adds a third list of optional mask values, and reports through parseOk whether
 * the whole file tree parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;


using WFMessageBox = System.Windows.Forms.MessageBox;

using Verification.Utilities;

namespace Verification.Model
{
    class AscReader
    {
        public AscReader()
        {
        }

        /// <summary>
        /// Returns three lists, [addresses, values, masks], as raw token text. parseOk is false
        /// when any line in this file or in a loaded file is rejected, and the lists then hold only
        /// the entries read before that line.
        /// </summary>
        public List<string>[] LoadString(string fileName, ref bool parseOk)
        {
            List<string> openFileList = new List<string>();
            // The root path must be in the open list so that an LD pointing back at it, spelled
            // the same way, is caught as a cycle.
            openFileList.Add(fileName);
            List<string>[] rets = this._LoadAscString(fileName, openFileList, ref parseOk);
            openFileList.Remove(fileName);
            return rets;
        }

        /// <summary>
        /// Returns two lists, [addresses, values], as integers with no error flag. A caller can
        /// only tell that parsing stopped early from what the lists contain.
        /// </summary>
        public List<int>[] Load(string fileName)
        {
            List<string> openFileList = new List<string>();
            openFileList.Add(fileName);
            List<int>[] rets = this._LoadAsc(fileName, openFileList);
            openFileList.Remove(fileName);
            return rets;
        }

        /*
         *           return the string of ",".
         *                 0xF5                     // Single Address Write
         *                 0xF5 0x41                // Double Address Write
         *                 0xF5 0x42 0x47           // Triple Address Write
         *                 0xF5 0x11 0x22 0x33 0x44 // Burst Write
         *                 0xFD 0x0004              // Single Write
         */
        private List<int>[] _LoadAsc(string fileName, List<string> openFileList)
        {
            // rets1 collects addresses and rets2 values; entry i of each comes from the same
            // script line.
            List<int> rets1 = new List<int>();
            List<int> rets2 = new List<int>();
            TextReader tr = new StreamReader(fileName);
            // The pattern is anchored only at the start, so a token passes when it begins with at
            // least one hex digit.
            const string pattern = @"^([0-9]|[A-F]|[a-f])+";
            Regex hexRe = new Regex(pattern);
            // Matches the file-name argument of an LD line; that name is resolved against the
            // directory of the file being read.
            const string pattern2 = @"^([A-Za-z0-9_])+.asc";
            Regex loadRe = new Regex(pattern2);
            char[] splitchar = { ' ', '\t', '\n' };
            string[] result;
            int lines_num = 1;
            while (true)
            {
                string line = null;
                line = tr.ReadLine();
                if (line == null)
                    break;
                
                // Remove comment
                int ret = line.IndexOf("//");
                // Everything from the first "//" onward is dropped, so "3000 12 // gain" keeps
                // only "3000" and "12".
                if (ret != -1)
                {
                    // Delete comment from the line
                    line = line.Substring(0, ret);
                }

                // Split and Trim
                result = line.Split(splitchar, StringSplitOptions.RemoveEmptyEntries);
                
                // check empty row
                bool ContainItem = true;// default invalid
                // The split drops empty entries, so result is empty for a blank or comment-only
                // line and the flag stays true.
                foreach (string str in result)
                {
                    if (str.Length != 0)
                    {
                        ContainItem = false; // valid
                        break;
                    }
                }
                //do not process invalid row
                if (ContainItem == true)
                {
                    continue; //This is need to ignore empty line
                }

                // Check Address
                Match m = hexRe.Match(result[0]);
                // A hex first token is a register address. For "3000 12", 0x3000 = 12288 is added
                // here and 0x12 = 18 is added below.
                if (m.Success)
                {
                    rets1.Add(Convert.ToInt32(result[0], 16));
                }
                else if (result[0].Equals("LD"))
                {
                    // An LD line carries the file to load as its second token.
                    Match m1 = loadRe.Match(result[1]);
                    if (m1.Success)
                    {
                        /* Get path prefix from file name */
                        char[] splitter = { '\\' };
                        string[] result1 = fileName.Split(splitter);
                        // The prefix is the path up to and including the last backslash.
                        // "C:\scripts\a.asc" loses "a.asc" and leaves "C:\scripts\", so "LD b.asc"
                        // resolves to "C:\scripts\b.asc". With no backslash the prefix is empty.
                        string prefix = fileName.Substring(0, fileName.Length - result1[result1.Length - 1].Length);
                        string fullLoadFileName = prefix + result[1];
                        // A path that is already open means a load cycle. Reading of this file
                        // ends, and the pairs collected so far are returned.
                        if (openFileList.Contains(fullLoadFileName))
                        {
                            tr.Close();
                            break;
                        }
                        /* Add this file to open list (for nested files) */
                        try
                        {
                            // The child path stays in the list only while its contents are read.
                            // The same file can be loaded again later, just not inside itself.
                            openFileList.Add(fullLoadFileName);
                            List<int>[] rets3 = this._LoadAsc(fullLoadFileName, openFileList);
                            openFileList.Remove(fullLoadFileName);
                            // The child's pairs are spliced in at the LD line's position, which
                            // keeps script order across files.
                            for (int i = 0; i < rets3[0].Count; i++)
                            {
                                rets1.Add(rets3[0][i]);
                                rets2.Add(rets3[1][i]);
                            }
                            lines_num++;
                            // Skips the value check below, which applies only to address lines.
                            continue;
                        }
                        catch (Exception e)
                        {
                            // Any exception from the child, such as a file that cannot be opened,
                            // ends this file without a message. The caller sees only the pairs
                            // read before it.
                            tr.Close();
                            break;
                        }
                    }
                    else
                    {
                        tr.Close();
                        break;
                    }
                }
                else
                {
                    // A first token that is neither hex nor LD ends parsing of this file.
                    tr.Close();
                    break;
                }

                // Check Value
                if (result.Length < 2)
                {
                    // An address with no value token ends parsing here.
                    tr.Close();
                    break;
                }
                Match n = hexRe.Match(result[1]);
                if (n.Success)
                {
                    try
                    {
                        rets2.Add(Convert.ToInt32(result[1], 16));
                    }
                    catch (Exception e)
                    {
                        tr.Close();
                        break;
                    }

                }
                else
                {
                    tr.Close();
                    break;
                }
                lines_num++;
            }

            /* all script are expected -> return all reads */
            tr.Close();
            // Index 0 holds addresses and index 1 holds values.
            List<int>[] rets = new List<int>[2];
            rets[0] = rets1;
            rets[1] = rets2;
            return rets;
        }

        /// <summary>
        /// Follows the same steps as _LoadAsc but keeps tokens as text and adds a mask list. Every
        /// early exit sets getParseErr so the caller's parseOk reports it, and an LD cycle counts
        /// as an error here.
        /// </summary>
        private List<string>[] _LoadAscString(string fileName, List<string> openFileList, ref bool parseOk)
        {
            List<string> rets1 = new List<string>();
            List<string> rets2 = new List<string>();
            // For each address/value pair, rets3 holds the lowercase mask hex text, or an empty
            // string when the line has no mask.
            List<string> rets3 = new List<string>();
            TextReader tr = new StreamReader(fileName);
            const string pattern = @"^([0-9]|[A-F]|[a-f])+";
            Regex hexRe = new Regex(pattern);
            const string pattern2 = @"^([A-Za-z0-9_])+.asc";
            Regex loadRe = new Regex(pattern2);
            char[] splitchar = { ' ', '\t', '\n' };
            // Set to 1 at every early exit and copied into parseOk after the loop.
            int getParseErr = 0;
            string[] result;
            int lines_num = 1;
            while (true)
            {
                string line = null;
                line = tr.ReadLine();
                if (line == null)
                    break;
                
                // Remove comment
                int ret = line.IndexOf("//");
                if (ret != -1)
                {
                    // Delete comment from the line
                    line = line.Substring(0, ret);
                }

                // Split and Trim
                result = line.Split(splitchar, StringSplitOptions.RemoveEmptyEntries);
                
                // check empty row
                bool ContainItem = true;// default invalid
                foreach (string str in result)
                {
                    if (str.Length != 0)
                    {
                        ContainItem = false; // valid
                        break;
                    }
                }
                //do not process invalid row
                if (ContainItem == true)
                {
                    continue; //This is need to ignore empty line
                }

                // Check Address
                Match m = hexRe.Match(result[0]);
                {
                    if (m.Success)
                    {
                        // The address text is kept exactly as written, including letter case.
                        rets1.Add(result[0]);
                    }
                    else
                    {
                        /* Check if ld command */
                        if (result[0].Equals("LD"))
                        {
                            Match m1 = loadRe.Match(result[1]);
                            if (m1.Success)
                            {
                                /* Get path prefix from file name */
                                char[] splitter = { '\\' };
                                string[] result1 = fileName.Split(splitter);
                                string prefix = fileName.Substring(0, fileName.Length - result1[result1.Length - 1].Length);
                                string fullLoadFileName = prefix + result[1];
                                if (openFileList.Contains(fullLoadFileName))
                                {
                                    tr.Close();
                                    getParseErr = 1;
                                    break;
                                }

                                /* Parse file */
                                try
                                {
                                    // A separate flag for the nested file, so its failure can be
                                    // passed on after its entries are copied.
                                    bool parseOk1 = true;

                                    /* Add this file to open list (for nested files) */
                                    openFileList.Add(fullLoadFileName);
                                    
                                    List<string>[] ret1 = this._LoadAscString(fullLoadFileName, openFileList, ref parseOk1);
                                    openFileList.Remove(fullLoadFileName);
                                    // Entries the child read before any failure are still merged.
                                    // The child's failure then stops this file too, so one bad
                                    // line anywhere in the tree ends the whole parse with parseOk
                                    // false.
                                    for (int i = 0; i < ret1[0].Count; i++)
                                    {
                                        rets1.Add(ret1[0][i]);
                                        rets2.Add(ret1[1][i]);
                                        rets3.Add(ret1[2][i]);
                                    }
                                    if (!parseOk1)
                                    {
                                        tr.Close();
                                        getParseErr = 1;
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    /* This file is not expected -> return all reads from here */
                                    tr.Close();
                                    getParseErr = 1;
                                    break;
                                }

                                lines_num++;
                                // Skips the value and mask checks, which apply only to address
                                // lines.
                                continue;
                            }
                           else
                            {
                                /* This file is not expected -> return all reads from here */
                                tr.Close();
                                getParseErr = 1;
                                break;
                            }

                        }
                       
                        /* This file is not expected -> return all reads from here */
                        tr.Close();
                        // Reached for any first token that is neither hex nor LD.
                        getParseErr = 1;
                        break;
                    }
                }
                // Check Value
                if (result.Length < 2)
                {
                    // An address with no value is an error here, just as it is in _LoadAsc.
                    tr.Close();
                    getParseErr = 1;
                    break;
                }
                Match n = hexRe.Match(result[1]);
                {
                    if (n.Success)
                    {
                        try
                        {
                            rets2.Add(result[1]);
                        }
                        catch (Exception e)
                        {
                            /* This file is not expected -> return all reads from here */
                            tr.Close();
                            getParseErr = 1;
                            break;
                        }

                    }
                    else
                    {
                       /* This file is not expected -> return all reads from here */
                        tr.Close();
                        getParseErr = 1;
                        break;
                    }
                }
                // An optional third token such as "Mask[FF]" splits on the brackets into "Mask"
                // and "FF". The keyword is matched without regard to case, and "ff" is stored.
                int isMask = 0;
                if(result.Length >= 3)
                {
                    char[] splitchar_mask = { '[', ']' };
                    string[] result1 = result[2].Split(splitchar_mask, StringSplitOptions.RemoveEmptyEntries);
                    if(result1.Length == 2)
                    {
                        if (result1[0].ToLower().Equals("mask"))
                        {
                            string maskstr = result1[1].ToLower();
                            if (hexRe.IsMatch(maskstr))
                            {
                                rets3.Add(maskstr);
                                isMask = 1;
                            }
                        }
                    }
                }
                // An empty string is added whenever no valid mask is found, which keeps rets3 the
                // same length as the value list.
                if (isMask == 0)
                    rets3.Add("");
                lines_num++;
            }
            /* all script are expected -> return all reads */
            tr.Close();
            // Only the outermost call's parseOk reaches the public caller; nested calls report
            // through their own flag.
            if (getParseErr == 1)
                parseOk = false;
            else
                parseOk = true;

            List<string>[] rets = new List<string>[3];
            rets[0] = rets1;
            rets[1] = rets2;
            rets[2] = rets3;
            return rets;
        }


    }
}
