/*
 * Parses register (.asc) files into parallel lists of addresses, values and, in the string
 * variant, bit masks, and also reads and appends simple tag=value settings. Anything from //
 * onward on a line is dropped. Each non-blank line must then either start with a hex address
 * followed by a hex value and an optional mask[hex] token, or be LD followed by another .asc name,
 * which is loaded recursively from the same directory and merged in place. The public Load methods
 * seed a list of open files that each include adds to and removes from around its recursive call,
 * so the list holds the current include chain. Parsing stops at the first bad line and keeps the
 * rows read before it.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;


using System.Diagnostics;

namespace RegTable.ViewModel
{
    class AscReader
    {
        public AscReader()
        {
        }

        /// <summary>
        /// Returns three lists indexed alike: addresses, values and masks as strings. parseOk is
        /// false if any line in the file or its includes failed.
        /// </summary>
        public List<string>[] LoadString(string fileName, ref bool parseOk)
        {
            List<String> openFileList = new List<String>();
            openFileList.Add(fileName);
            List<String>[] values = _LoadAscString(fileName, openFileList, ref parseOk);
            // openFileList records the chain of files being included, so a file that includes
            // itself, directly or through another file, is reported as a parse failure.
            openFileList.Remove(fileName);
            return values;
        }

        /// <summary>
        /// Integer variant: returns addresses and values converted from hex, with no mask list and
        /// no failure flag.
        /// </summary>
        public List<int>[] Load(string fileName)
        {
            List<String> openFileList = new List<String>();
            openFileList.Add(fileName);
            List<int>[] values = _LoadAsc(fileName, openFileList);
            openFileList.Remove(fileName);
            return values;
        }

        /// <summary>
        /// Reads one file line by line. On any failure it closes the reader, sets retFlag and
        /// leaves the loop, so the caller gets the rows gathered so far along with parseOk false.
        /// </summary>
        List<String>[] _LoadAscString(string fileName, List<String> openFileList, ref bool parseOk)
        {
            List<String> regAddrList = new List<String>();
            List<String> regValueList = new List<String>();
            List<String> regValueMask = new List<String>(); //Register Bit Mask
            TextReader sr = new StreamReader(fileName);
            // Only the start is anchored, so a token passes if it begins with a hex digit; L is
            // not hex, so LD never counts as an address.
            string regAddrPattern = @"^([0-9]|[A-F]|[a-f])+";
            Regex regAddrRegex = new Regex(regAddrPattern);
            string ascFileNamePattern = @"^([A-Za-z0-9_])+.asc";
            Regex ascFileNameRegex = new Regex(ascFileNamePattern);

            char[] delimiterChars = { ' ', '\t', '\n' };
            int retFlag = 0;
            int lineNum = 1;
            while (true)
            {
                String readLine = null;
                readLine = sr.ReadLine();

                if (readLine == null)
                {
                    break;
                }

                //Stripe the comment
                int commentIndex = readLine.IndexOf("//");
                if (commentIndex != -1)
                {
                    readLine = readLine.Substring(0, commentIndex);
                }
                string[] words = readLine.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                //Check does it a empty line
                Boolean skipOtherCheck = true;
                // Split with RemoveEmptyEntries yields no empty tokens, so the line is skipped
                // only when it held nothing but whitespace or a comment.
                foreach (string token in words)
                {
                    if (token.Length != 0)
                    {
                        skipOtherCheck = false;
                        break;
                    }
                }
                if (skipOtherCheck)
                {
                    continue;
                }

                // An address line records the address here, then falls through to the value and
                // mask checks below.
                if (regAddrRegex.IsMatch(words[0]))
                {
                    regAddrList.Add(words[0]);
                }
                else if (words[0].Equals("LD"))
                {
                    if (ascFileNameRegex.IsMatch(words[1]))
                    {
                        char[] delimitedChars2 = { '\\' };
                        String[] tokens = fileName.Split(delimitedChars2);
                        // The directory is the path minus its last backslash-separated part:
                        // C:\regs\top.asc with LD sub.asc gives C:\regs\sub.asc. A name with no
                        // backslash gives an empty directory, so the include name is used as
                        // written.
                        string fileDir = fileName.Substring(0, fileName.Length - tokens[tokens.Length - 1].Length);
                        string subAscFileName = fileDir + words[1];

                        try
                        {
                            Boolean ret = true;
                            // A name already on the chain means the include loops back to a file
                            // that is still open; that ends this file as a failure.
                            if (openFileList.Contains(subAscFileName))
                            {
                                sr.Close();
                                retFlag = 1;
                                break;
                            }
                            openFileList.Add(subAscFileName);
                            // An include that fails its parse still has its partial results
                            // merged, and then stops this file as well.
                            List<String>[] ret_values = _LoadAscString(subAscFileName, openFileList,ref ret);
                            openFileList.Remove(subAscFileName);
                            for (int i = 0; i < ret_values[0].Count; i++)
                            {
                                regAddrList.Add(ret_values[0][i]);
                                regValueList.Add(ret_values[1][i]);
                                // Masks are padded with empty strings so the mask list stays
                                // indexed like the address list.
                                regValueMask.Add(i < ret_values[2].Count ? ret_values[2][i] : "");
                            }
                            if (!ret)
                            {
                                sr.Close();
                                retFlag = 1;
                                break;
                            }
                        }
                        catch (Exception e)
                        {

                            sr.Close();
                            retFlag = 1;
                            break;
                        }
                        // An include line carries no value or mask, so the remaining checks are
                        // skipped.
                        continue;
                    }
                    else
                    {
                        sr.Close();
                        retFlag = 1;
                        break;
                    }
                }
                else
                {
                    // Any first token that is neither hex nor LD fails the parse.
                    sr.Close();
                    retFlag = 1;
                    break;
                }

                // A line holding only an address fails the parse here.
                if (words.Length > 1 && regAddrRegex.IsMatch(words[1]))
                {
                    try
                    {
                        regValueList.Add(words[1]);
                    }
                    catch (Exception e)
                    {
                        sr.Close();
                        retFlag = 1;
                        break;
                    }
                }
                else
                {
                    sr.Close();
                    retFlag = 1;
                    break;
                }

                int flag = 0;
                // The optional third token must look like mask[hex]. Splitting MASK[0F] on the
                // brackets gives MASK and 0F; the keyword is compared case-insensitively and the
                // mask is stored lowercased as 0f.
                if(!(words.Length < 3))
                {
                    char[] spliter = { '[', ']' };
                    string[] maskstring = words[2].Split(spliter, StringSplitOptions.RemoveEmptyEntries);
                    if (maskstring.Length == 2)
                    {
                        if (maskstring[0].ToLower().Equals("mask"))
                        {
                            string hexpart = (maskstring[1]).ToLower();
                            if(regAddrRegex.IsMatch(hexpart))
                            {
                                regValueMask.Add(hexpart);
                                flag = 1;
                            }
                        }
                    }
                }

                //Register Bit Mask
                if (flag == 0)
                {
                    // A missing or malformed mask token stores an empty string, so the address row
                    // still has one mask entry.
                    regValueMask.Add("");
                }
                lineNum++;
            }
            sr.Close();
            // parseOk is written only after the loop, so the caller's incoming value is
            // overwritten on every call.
            if (retFlag == 1)
                parseOk = false;
            else
                parseOk = true;

            // Index 0 holds addresses, index 1 values and index 2 masks.
            List<String>[] retValue = new List<String>[3];
            retValue[0] = regAddrList;
            retValue[1] = regValueList;
            retValue[2] = regValueMask;//Register Bit Mask
            return retValue;
        }

        /// <summary>
        /// Same as the string version but converts to int with no mask list. Errors close the
        /// reader and stop the loop, keeping rows read before them.
        /// </summary>
        List<int>[] _LoadAsc(string fileName, List<String> openFileList)
        {
            List<int> regAddrList = new List<int>();
            List<int> regValueList = new List<int>();
            TextReader sr = new StreamReader(fileName);
            string regAddrPattern = @"^([0-9]|[A-F]|[a-f])+";
            Regex regAddrRegex = new Regex(regAddrPattern);
            string ascFileNamePattern = @"^([A-Za-z0-9_])+.asc";
            Regex ascFileNameRegex = new Regex(ascFileNamePattern);

            char[] delimiterChars = { ' ', '\t', '\n' };
            int lineNum = 1;
            while (true)
            {
                String readLine = null;
                readLine = sr.ReadLine();

                if (readLine == null)
                {
                    break;
                }

                //Stripe the comment
                int commentIndex = readLine.IndexOf("//");
                if (commentIndex != -1)
                {
                    readLine = readLine.Substring(0, commentIndex);
                }
                string[] words = readLine.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                //Check does it a empty line
                Boolean skipOtherCheck = true;
                foreach (string token in words)
                {
                    if (token.Length != 0)
                    {
                        skipOtherCheck = false;
                        break;
                    }
                }
                if (skipOtherCheck)
                {
                    continue;
                }

                if (regAddrRegex.IsMatch(words[0]))
                {
                    // Addresses are stored as numbers parsed in base 16, so 1A becomes 26.
                    regAddrList.Add(Convert.ToInt32(words[0], 16));
                }
                else if (words[0].Equals("LD"))
                {                    
                    if (ascFileNameRegex.IsMatch(words[1]))
                    {
                        char[] delimitedChars2 = { '\\' };
                        String[] tokens = fileName.Split(delimitedChars2);
                        string fileDir = fileName.Substring(0, fileName.Length - tokens[tokens.Length - 1].Length);
                        string subAscFileName = fileDir + words[1];

                        try
                        {
                            // A looping include ends this file without any flag; rows read before
                            // it are kept.
                            if (openFileList.Contains(subAscFileName))
                            {
                                sr.Close();
                                break;
                            }
                            openFileList.Add(subAscFileName);
                            List<int>[] ret_values = _LoadAsc(subAscFileName, openFileList);
                            openFileList.Remove(subAscFileName);
                            for (int i = 0; i < ret_values[0].Count; i++)
                            {
                                regAddrList.Add(ret_values[0][i]);
                                regValueList.Add(ret_values[1][i]);
                            }
                        }
                        catch (Exception e)
                        {

                            sr.Close();
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        sr.Close();
                        break;
                    }
                }
                else
                {
                    sr.Close();
                    break;
                }

                if (words.Length > 1 && regAddrRegex.IsMatch(words[1]))
                {
                    try
                    {
                        // Base-16 conversion to Int32 accepts up to eight digits, so FFFFFFFF
                        // becomes -1; a longer value raises an exception that ends the read.
                        regValueList.Add(Convert.ToInt32(words[1], 16));
                    }
                    catch (Exception e)
                    {
                        sr.Close();
                        break;
                    }
                }
                else
                {
                    sr.Close();
                    break;
                }
            }
            sr.Close();

            List<int>[] retValue = new List<int>[2];
            retValue[0] = regAddrList;
            retValue[1] = regValueList;
            return retValue;
        }

        /// <summary>
        /// Scans every line as tag=value and skips lines that start with #. When the text before
        /// the first = equals tag exactly, data gets the text between the first and second =, so
        /// Bank=3 yields 3 and a=b=c yields b. Later matches overwrite earlier ones, so the last
        /// line wins; if the tag is absent, data keeps its incoming value. Returns false only when
        /// an exception is thrown, such as for a missing file.
        /// </summary>
        public bool ReadSettingFromFile(string file_path, string tag, ref string data)
        {
            int line_count_step = 0;
            bool bRet = true;
            try
            {
                System.IO.StreamReader ConfigDataFile = System.IO.File.OpenText(file_path);
                string strLine;

                while ((strLine = ConfigDataFile.ReadLine()) != null)
                {
                    // Each line and each piece of it is written to trace output.
                    System.Diagnostics.Trace.TraceInformation("============");
                    string[] strList = strLine.Split('=');

                    line_count_step = 1;
                    foreach (String str in strList)
                    {
                        System.Diagnostics.Trace.TraceInformation(str);
                        if (1 == line_count_step)
                        {
                            if (str.StartsWith("#"))
                            {
                                line_count_step = 0;
                                break;
                            }
                            else if (tag == str)
                                line_count_step = 2;
                            else
                                line_count_step = 0;

                        }
                        else if (2 == line_count_step)
                        {
                            data = str;
                            line_count_step = 0;
                            break;
                        }
                    }
                }
                ConfigDataFile.Close();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation("Parse" + file_path + "FAIL!");
                bRet = false;
            }

            return bRet;
        }

        public void DeleteFile(string file_path)
        {
            System.IO.File.Delete(file_path);
        }
        /// <summary>
        /// Appends a new tag=data line rather than replacing an existing one, creating the file if
        /// needed. Since ReadSettingFromFile keeps the last match, the newest write is the one read
        /// back. Within this class, DeleteFile is the only way to drop old entries.
        /// </summary>
        public void WriteSettingToFile(string file_path, string tag, string data)
        {
            using (System.IO.StreamWriter ConfigDataFile = System.IO.File.AppendText(file_path))
            {
                ConfigDataFile.WriteLine(tag + "=" + data);
            }
        }
    }
}
