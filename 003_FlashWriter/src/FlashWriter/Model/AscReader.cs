/*
 * Reads a line-based .asc command script into parallel lists, with one entry per script line. Two
 * parsers share the same line rules. Each line has its // comment stripped and is split on blanks;
 * the first token is a hex command and the second a hex data value. A line can instead be LD
 * followed by a file name; that file is read recursively from the including file's folder and
 * spliced in at that point. Load and LoadString put the top file in the list of open names before
 * calling the recursive parser, and that list is what stops an include from reading itself. Load
 * converts tokens to integers, while LoadString keeps them as text, adds a third mask list and
 * reports success through parseOk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace FlashWriter.Model
{
    /// <summary>
    /// Holds no state: every call builds its own reader, patterns and include list, so one instance
    /// can be reused for any number of files.
    /// </summary>
    class AscReader
    {
        public AscReader() { }

        /// <summary>
        /// Returns three lists: command text, data text and mask text. The mask is empty where a
        /// line has none. parseOk is set to false when any line fails, including a line in an
        /// included file; reading then stops and the lists hold what was collected up to that
        /// point.
        /// </summary>
        public List<string>[] LoadString(string fileName, ref bool parseOk)
        {
            List<string> openFileList = new List<string>();
            openFileList.Add(fileName);
            List<string>[] command = _LoadAscString(fileName, openFileList, ref parseOk);
            openFileList.Remove(fileName);
            return command;
        }

        /// <summary>
        /// Returns two integer lists, [0] commands and [1] data. There is no success flag, so a
        /// failed line just ends reading and the caller gets what was collected so far. The command
        /// conversion is not inside a try, so a token that passes the hex pattern but is not all
        /// hex, such as 1G, ends the call with a FormatException.
        /// </summary>
        public List<int>[] Load(string fileName)
        {
            List<string> openFileList = new List<string>();
            openFileList.Add(fileName);
            List<int>[] command = _LoadAsc(fileName, openFileList);
            openFileList.Remove(fileName);

            return command;
        }


        //this is for non-list format (GUI)
        private List<int>[] _LoadAsc(string fileName, List<string> openFileList)
        {
            List<int> ctrlCommand = new List<int>();
            List<int> ctrlData = new List<int>();
            TextReader tr = new StreamReader(fileName);
            // The pattern is anchored only at the start, so it accepts any token that begins with
            // a hex digit: "A0", "ff" and "1G" all match.
            string patt_num = @"^([0-9]|[A-F]|[a-f])+";
            Regex reg_num = new Regex(patt_num);
            // Accepts an LD argument that starts with letters, digits or underscores followed by
            // any one character and asc, for example init_1.asc; only the start of the name is
            // anchored.
            string patt_asc = @"^([A-Za-z0-9_])+.asc";
            Regex reg_asc = new Regex(patt_asc);

            // Consecutive separators count as one, so "A0  12" and an indented line split alike.
            char[] chararrForSplit = new char[] { ' ', '\t', '\n' };

            int lineNo = 1;
            while (true)
            {
                string oneLine = null;
                oneLine = tr.ReadLine();

                if (oneLine == null) { break; }
                else
                {
                    // Everything from the first // onward is dropped. "A0 12 // set" becomes "A0
                    // 12 ", and a line holding only a comment ends up with no tokens.
                    int commentIndex = oneLine.IndexOf(@"//");
                    if (commentIndex != -1)
                    {
                        oneLine = oneLine.Substring(0, commentIndex);
                    }
                    string[] line = oneLine.Split(chararrForSplit, StringSplitOptions.RemoveEmptyEntries);
                    // Because RemoveEmptyEntries drops empty tokens, empty stays true only when
                    // the line had no tokens at all, and such lines are skipped.
                    bool empty = true;
                    foreach (string str in line)
                    {
                        if (str.Length != 0) { empty = false; break; }
                    }

                    if (empty) { }   //The line is empty 
                    else
                    {
                        if (reg_num.IsMatch(line[0]))   //reg_num.IsMatch = matched
                        {
                            // The command is parsed in base 16, so "A0" becomes 160.
                            ctrlCommand.Add(Convert.ToInt32(line[0], 16));
                        }
                        else if (line[0].Equals("LD"))
                        {
                            if (reg_asc.IsMatch(line[1]))  //Is file?
                            {
                                char[] folder = new char[] { '\\' };
                                // The including file's folder is its name up to and including the
                                // last backslash. For .\Asc\Flash.asc the last segment Flash.asc
                                // is cut, leaving .\Asc\, so LD sub.asc reads .\Asc\sub.asc. A
                                // name with no backslash yields an empty folder, and the include
                                // is then looked up from the working directory.
                                string[] folderpath = fileName.Split(folder);
                                string fpath = fileName.Substring(0, fileName.Length - folderpath[folderpath.Length - 1].Length);
                                string fileForRead = fpath + line[1];

                                bool included = false;
                                try
                                {
                                    // Names are recorded in openFileList while nested, and a name
                                    // already in the list stops a recursive include.
                                    if (openFileList.Exists(f => string.Equals(f, fileForRead, StringComparison.OrdinalIgnoreCase)))
                                        throw new InvalidDataException(string.Format("\"{0}\" is already being read", line[1]));
                                    openFileList.Add(fileForRead);
                                    List<int>[] commandInList = _LoadAsc(fileForRead, openFileList);
                                    // Removing the name after the nested read lets a later LD of
                                    // the same file at the same level be read again; only nesting
                                    // a file inside itself is refused.
                                    openFileList.Remove(fileForRead);

                                    // Included commands and data are appended in order at the LD
                                    // line, as if the included lines were pasted here.
                                    for (int count = 0; count < commandInList[0].Count; count++)
                                    {
                                        ctrlCommand.Add(commandInList[0][count]);
                                        ctrlData.Add(commandInList[1][count]);
                                    }
                                    included = true;
                                }
                                catch (Exception)
                                {
                                    // Any failure in the include ends reading of this file as
                                    // well, whether it is the nesting check, a missing file or a
                                    // conversion error. This method has no flag, so the caller
                                    // sees only the shorter lists.
                                    tr.Close();
                                    break;
                                }
                                // A successfully read include stands for the whole LD line, so the
                                // data step below is skipped for it.
                                if (included)
                                {
                                    lineNo++;
                                    continue;
                                }
                            }
                            else
                            {
                                // An LD argument that does not match the .asc name pattern stops
                                // reading.
                                tr.Close();
                                break;
                            }
                        }
                        else
                        {
                            // A first token that is neither hex nor LD stops reading.
                            tr.Close();
                            string errMsg = string.Format("\"{0}\" is not a valid hexadecimal value", line[0]);
                            break;
                        }

                        // The data token must exist and start with a hex digit; a command alone on
                        // its line stops reading here, after its command value was already added.
                        if (line.Length > 1 && reg_num.IsMatch(line[1]))   //reg_num.IsMatch = matched
                        {
                            try
                            {
                                // Unlike the command, the data conversion is caught, so a data
                                // token like 1G ends reading instead of throwing.
                                ctrlData.Add(Convert.ToInt32(line[1], 16));
                            }
                            catch (Exception)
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
                    }
                }
                lineNo++;
            }

            tr.Close();

            // Index 0 holds commands and index 1 holds data; entry i of each comes from the same
            // script line.
            List<int>[] command = new List<int>[2];
            command[0] = ctrlCommand;
            command[1] = ctrlData;

            return command;
        }


        //this is for list format
        private List<string>[] _LoadAscString(string fileName, List<string> openFileList, ref bool parseOk)
        {
            // ctrlMask gets one entry per command line, holding empty text when the line has no
            // valid mask.
            List<string> ctrlCommand = new List<string>();
            List<string> ctrlData = new List<string>();
            List<string> ctrlMask = new List<string>();
            TextReader tr = new StreamReader(fileName);
            string patt_num = @"^([0-9]|[A-F]|[a-f])+";
            Regex reg_num = new Regex(patt_num);
            string patt_asc = @"^([A-Za-z0-9_])+.asc";
            Regex reg_asc = new Regex(patt_asc);

            char[] chararrForSplit = new char[] { ' ', '\t', '\n' };

            // Stays 0 while every line parses; any failure sets it to 1, and at the end 1 becomes
            // parseOk false.
            int returnCode = 0;

            int lineNo = 1;
            while (true)
            {
                string oneLine = null;
                oneLine = tr.ReadLine();

                if (oneLine == null) { break; }
                else
                {
                    int commentIndex = oneLine.IndexOf(@"//");
                    if (commentIndex != -1)
                    {
                        oneLine = oneLine.Substring(0, commentIndex);
                    }
                    string[] line = oneLine.Split(chararrForSplit, StringSplitOptions.RemoveEmptyEntries);
                    bool empty = true;
                    foreach (string str in line)
                    {
                        if (str.Length != 0) { empty = false; break; }
                    }

                    if (empty) { }   //The line is empty 
                    else
                    {
                        if (reg_num.IsMatch(line[0]))   //reg_num.IsMatch = matched
                        {
                            // Tokens are kept exactly as written, so case and leading zeros
                            // survive. "dl" also lands here because d is a hex digit;
                            // AscStringListToFlashFunc in the view model treats that token as a
                            // command of its own.
                            ctrlCommand.Add(line[0]);
                        }
                        else
                        {
                            if (line[0].Equals("LD"))
                            {
                                if (reg_asc.IsMatch(line[1]))  //Is file?
                                {
                                    char[] folder = new char[] { '\\' };
                                    string[] folderpath = fileName.Split(folder);
                                    string fpath = fileName.Substring(0, fileName.Length - folderpath[folderpath.Length - 1].Length);   //parent folder
                                    string fileForRead = fpath + line[1];

                                    try
                                    {
                                        // Starts true, so the only way this include can report
                                        // failure is the nested call setting it to false.
                                        bool nestedParseOk = true;
                                        if (openFileList.Exists(f => string.Equals(f, fileForRead, StringComparison.OrdinalIgnoreCase)))
                                            throw new InvalidDataException(string.Format("\"{0}\" is already being read", line[1]));
                                        openFileList.Add(fileForRead);

                                        // A failure inside the included file is passed on
                                        // through nestedParseOk.
                                        List<string>[] commandInList = _LoadAscString(fileForRead, openFileList, ref nestedParseOk);
                                        openFileList.Remove(fileForRead);

                                        for (int count = 0; count < commandInList[0].Count; count++)
                                        {
                                            // Included files contribute their mask entries, so the
                                            // mask list stays aligned with the command list after
                                            // an include.
                                            ctrlCommand.Add(commandInList[0][count]);
                                            ctrlData.Add(commandInList[1][count]);
                                            ctrlMask.Add(commandInList[2][count]);
                                        }
                                        // Entries already read from a failing include are kept
                                        // before reading stops; the reader is then closed by the
                                        // Close after the loop.
                                        if (!nestedParseOk)
                                        {
                                            returnCode = 1;
                                            break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        tr.Close();
                                        returnCode = 1;
                                        break;
                                    }
                                    // A successful include stands for the whole LD line, so no
                                    // data or mask is read for it.
                                    lineNo++;
                                    continue;
                                }
                                else
                                {
                                    tr.Close();
                                    returnCode = 1;
                                    break;
                                }
                            }
                            else
                            {
                                tr.Close();
                                returnCode = 1;
                                break;
                            }
                        }

                        //data
                        if (line.Length > 1 && reg_num.IsMatch(line[1]))   //reg_num.IsMatch = matched
                        {
                            try
                            {
                                ctrlData.Add(line[1]);
                            }
                            catch (Exception)
                            {
                                tr.Close();
                                returnCode = 1;
                                break;
                            }
                        }
                        else
                        {
                            tr.Close();
                            returnCode = 1;
                            break;
                        }

                        // mask
                        int noMask = 0;
                        // The third token carries the mask, for example mask[FF] or [MASK][ff].
                        // Splitting on the brackets must give exactly two pieces, with the first
                        // piece equal to mask in any case. The value is stored lowercased, so
                        // mask[FF] stores "ff".
                        if (line.Length >= 3)
                        {
                            char[] arraySplitOne = new char[] { '[', ']' };
                            string[] arraySplitResult = line[2].Split(arraySplitOne, StringSplitOptions.RemoveEmptyEntries);                            
                            if (arraySplitResult.Length == 2)
                            {
                                if (arraySplitResult[0].ToLower().Equals("mask"))
                                {
                                    string data = arraySplitResult[1].ToLower();
                                    if (reg_num.IsMatch(data))
                                    {
                                        ctrlMask.Add(data);
                                        noMask = 1;
                                    }
                                }
                            }
                        }
                        // Lines with no valid mask, including a malformed third token, get an
                        // empty mask so list 2 stays aligned with the others by index.
                        if (noMask == 0)
                            ctrlMask.Add("");
                    }
                }
                lineNo++;
            }

            // Closing again here covers the break paths that did not close the reader; closing a
            // StreamReader a second time is allowed.
            tr.Close();
            if(returnCode==1)
                parseOk = false;
            else
                parseOk = true;

            // [0] holds command text, [1] data text and [2] mask text.
            List<string>[] command = new List<string>[3];
            command[0] = ctrlCommand;
            command[1] = ctrlData;
            command[2] = ctrlMask;

            return command;
        }      

    }
}
