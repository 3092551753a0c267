/*
 * Builds the register table shown in the UI from a spreadsheet, XML or encrypted description file
 * and keeps it in step with the register read and write calls of a DevWrapper. Construction finds
 * the file and parses it through LinqXml into document; CreateRoot then reshapes it into Bank and
 * Register elements with derived attributes, and every bank is read back. Reads and writes go bank
 * by bank: the bank index is written to BANK_ADDR, then each register field is extracted or merged
 * using its bit mask. Root's Changed handler marks edited registers as modified so a write sends
 * only those, and it is detached during device updates so refreshed values are not marked. Load
 * and Save replay or record .asc register lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Diagnostics;
using RegTable.Model;

namespace RegTable.ViewModel
{
    public class Table : NotificationObject
    {
        ///////////////////////////////////////////////////////////////////////
        // Properties
        DevWrapper ds = null;
        /// <summary>
        /// Register that receives the bank's Index before any of that bank's registers are read or
        /// written; Save also records it as the first line of each bank.
        /// </summary>
        const int BANK_ADDR = 0x7F;
        /// <summary>
        /// Empty means GetExcelFileName searches .\Excel; a non-empty value replaces that folder
        /// and is also the folder searched for .en files.
        /// </summary>
        string excelSearchPath = "";
        Uri tableSource = null;
        /// <summary>
        /// Parsed source description that CreateRoot reshapes into Root; the Encrypt methods
        /// replace it without rebuilding Root.
        /// </summary>
        XDocument document;
        /// <summary>
        /// -1 means every bank; any other value limits device reads and writes to the Bank whose
        /// Index equals it. It keeps its value after doReadReg or doWriteReg, so later refreshes
        /// such as the one after Load honour it too.
        /// </summary>
        int updateBank = -1;
        /// <summary>
        /// Creates the DevWrapper, loads the description from the default folder, builds Root and
        /// reads every bank so the table starts with current register values.
        /// </summary>
        public Table()
        {
            ds = new DevWrapper();
            document = GetXDocumentFromExcel();
            UpdateRoot();
            UpdateBankFromDevice(true);
        }

        /// <summary>
        /// Same sequence with a custom search folder; a null or empty searchPath keeps .\Excel. If
        /// no file is found, document is null, CreateRoot throws inside UpdateRoot's catch, and
        /// Root stays null.
        /// </summary>
        public Table(string searchPath)
        {
            if (searchPath != null && searchPath != "")
                excelSearchPath = searchPath;
            document = GetXDocumentFromExcel();
            ds = new DevWrapper();
            UpdateRoot();
            UpdateBankFromDevice(true);
        }

        /// <summary>
        /// Creates no DevWrapper, document or Root for either value of updateUI.
        /// </summary>
        public Table(bool updateUI)
        {
            if (updateUI == false)
            {
                return;
            }
        }

        /// <summary>
        /// Regenerates the encrypted file from the spreadsheet chosen by GetExcelFileName and
        /// returns the error code the parser sets. When no spreadsheet is found, 0 is returned
        /// unchanged and document becomes null.
        /// </summary>
        public int EncryptFileFromExcel()
        {
            int code = 0;
            document = EncryptFromExcel(ref code);
            return code;
        }

        /// <summary>
        /// Same as EncryptFileFromExcel, but uses the first spreadsheet under .\ExcelMobileNet.
        /// </summary>
        public int EncryptMobileNetFileFromExcel()
        {
            int code = 0;
            document = EncryptFromMobileNetExcel(ref code);
            return code;
        }

        /// <summary>
        /// Returns the description file to load from the search folder and all its subfolders. The
        /// order of preference is: a spreadsheet whose path contains the chip keyword, then an XML
        /// file containing it, then the first spreadsheet, then the first XML file, else null.
        /// </summary>
        private string GetExcelFileName()
        {
            string searchPath = @".\Excel";

            if (excelSearchPath != "")
                searchPath = excelSearchPath;

            List<string> extensions = new List<string> { ".xls", ".xlsx" };
            List<string> extensions2 = new List<string> { ".xml" };
            try
            {
                List<string> excel = Directory.GetFiles(searchPath, "*.*", SearchOption.AllDirectories)
                                              .Where(s => extensions.Contains(Path.GetExtension(s))).ToList();
                List<string> xml = Directory.GetFiles(searchPath, "*.*", SearchOption.AllDirectories)
                                              .Where(s => extensions2.Contains(Path.GetExtension(s))).ToList();

                List<string> sel;
                // Pass 0 scans the spreadsheets and pass 1 the XML files, so a matching
                // spreadsheet always wins over a matching XML file.
                for (int j = 0; j < 2; j++)
                {
                    if (j == 0)
                        sel = excel;
                    else
                        sel = xml;
                    string chipName = "";
                    // The keyword comes from DevWrapper's static GetKeywordHandler when one is
                    // assigned; otherwise chipName stays empty.
                    if (DevWrapper.GetKeywordHandler != null)
                        chipName = DevWrapper.GetKeywordHandler();

                    for(int k = 0; k < sel.Count; k++)
                     {
                         if (sel[k].Contains(chipName))
                             return sel[k];
                     }

                }

                if (excel.Count > 0)
                    return excel[0];

                if (xml.Count > 0)
                    return xml[0];

            }
            catch
            {
            }
            // Reached on any exception, for example a search folder that does not exist, and when
            // no file was found at all.
            return null;
        }
        /// <summary>
        /// Picks the first .xls or .xlsx under .\ExcelMobileNet and its subfolders, with no keyword
        /// matching; returns null when none exists or the search fails.
        /// </summary>
        private string GetExcelFileNameMobileNet()
        {
            string searchPath = @".\ExcelMobileNet";

            List<string> extensions = new List<string> { ".xls", ".xlsx" };
            try
            {
                IEnumerable<string> foundFiles = Directory.GetFiles(searchPath, "*.*", SearchOption.AllDirectories)
                                              .Where(s => extensions.Contains(Path.GetExtension(s)));
                int count = foundFiles.Count();
                if (count == 0)
                    return null;
                return foundFiles.First();
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Fallback source: the first .en file under excelSearchPath and its subfolders, or null
        /// when none is found or the search throws.
        /// </summary>
        private string GetEncryptFileName()
        {

            List<string> extensions = new List<string> { ".en" };

            try
            {
                IEnumerable<string> foundFiles = Directory.GetFiles(excelSearchPath, "*.*", SearchOption.AllDirectories)
                                              .Where(s => extensions.Contains(Path.GetExtension(s)));
                int count = foundFiles.Count();
                if (count == 0)
                    return null;

                return foundFiles.First();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Raises PropertyChanged only when a different Uri is assigned.
        /// </summary>
        public Uri TableSource
        {
            get { return this.tableSource; }
            set
            {
                if (value != this.tableSource)
                {
                    this.tableSource = value;
                    this.RaisePropertyChanged("TableSource");
                }
            }
        }

        /// <summary>
        /// Reshaped table the UI binds to; UpdateRoot replaces it as a whole, and it serves as the
        /// lock object for every device update.
        /// </summary>
        public XElement Root { get; private set; }

        /// <summary>
        /// The window's buttons: Read and Write take the bank from the TextBox passed as the
        /// command parameter; Load and Save ask for an .asc file.
        /// </summary>
        public ICommand ReadCommand { get { return new CommandHandler2(doReadReg, () => true); } }
        /// <summary>
        /// Like ReadCommand, each get returns a new handler whose can-execute check always returns
        /// true.
        /// </summary>
        public ICommand WriteCommand { get { return new CommandHandler2(doWriteReg, () => true); } }
        public ICommand LoadCommand { get { return new CommandHandler(doLoadReg, () => true); } }
        public ICommand SaveCommand { get { return new CommandHandler(doSaveReg, () => true); } }

        ///////////////////////////////////////////////////////////////////////
        // Operations

        private XDocument GetXDocumentFromExcel()
        {
            // Loads the spreadsheet or XML file first and decrypts an .en file only when none is
            // found; with neither it returns null. SetWorkingPath receives the chosen file before
            // parsing.
            LinqXml parser = new LinqXml();
            string excelName = GetExcelFileName();
            string encryptName = null;
            if (excelName == null)  // if no excel, try encrypt file
            {
                encryptName = GetEncryptFileName();
                if (encryptName == null)
                    return null;
                else
                {
                    parser.SetWorkingPath(encryptName);
                    return parser.GetXmlFromEncryptedFile(encryptName);
                }
            }
            else
            {
                parser.SetWorkingPath(excelName);
                return parser.GetXmlFromExcel(excelName);
            }
        }

        /// <summary>
        /// Both Encrypt helpers return null without touching errorCode when their folder has no
        /// spreadsheet.
        /// </summary>
        private XDocument EncryptFromExcel(ref int errorCode)
        {
            LinqXml parser = new LinqXml();
            string excelName = GetExcelFileName();
            if (excelName == null) return null;
            parser.SetWorkingPath(excelName);
            return parser.GenerateEncryptedFileFromExcel(excelName, ref errorCode);
        }
        private XDocument EncryptFromMobileNetExcel(ref int errorCode)
        {
            LinqXml parser = new LinqXml();
            string excelName = GetExcelFileNameMobileNet();
            if (excelName == null) return null;
            parser.SetWorkingPath(excelName);
            return parser.GenerateEncryptedFileFromMobileNetExcel(excelName, ref errorCode);
        }

        /// <summary>
        /// A null TableSource drops both document and Root; any other value rebuilds Root from the
        /// current document, not from the new Uri.
        /// </summary>
        private void OnTableSourceChanged()
        {
            if (this.TableSource == null)
            {
                this.document = null;
                Root = null;
            }
            else
                UpdateRoot();
        }

        /// <summary>
        /// Replaces Root with a fresh tree built from document. The Changed handler is first
        /// removed from the old tree so edits there stop marking registers, then attached to the
        /// new one. If the build fails, the exception is written to the console and Root is left
        /// null.
        /// </summary>
        private void UpdateRoot()
        {
            if (Root != null)
            {
                lock (this.Root)
                {
                    // Remove previously attached event handler
                    if (Root != null)
                        Root.Changed -= Root_Changed;
                    this.Root = null;
                }
            }
            try
            {
                // Update source
                this.Root = CreateRoot();
                // Attached event handler
                Root.Changed += Root_Changed;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Copies each child of the document root into a Bank element named after it, keeping only
        /// Register elements that have a Name child. It then adds the derived attributes: Index and
        /// IsShow on banks; IsMark, IsReadOnly and IsModified on registers; Start and Mask on Bit;
        /// a Value with HexValue; and decimal Address text with HexValue and DecValue.
        /// </summary>
        private XElement CreateRoot()
        {
            XElement root = new XElement(document.Root.Name,
                from bank in document.Root.Elements()
                select new XElement("Bank",
                    from register in bank.Elements("Register") where register.Elements("Name").Count() > 0
                    select register,
                    new XAttribute("Name", bank.Name))
                    );
            //create bank index
            foreach (XElement bank in root.Elements("Bank"))
            {
                XAttribute name = bank.Attribute("Name");
                // Index is the number after "Bank" in the element name, e.g. Bank3 gives Index 3.
                Match m = Regex.Match(name.Value, @"Bank(\d+)");
                if (m.Groups.Count == 2)
                {
                    bank.Add(new XAttribute("Index", m.Groups[1].Value));
                }
                bank.Add(new XAttribute("IsShow", "false"));
            }
            foreach (XElement r in root.Descendants("Register"))
            {
                // IsMark is true only when Mark is exactly "1", and IsReadOnly only when RW is
                // exactly "R". Booleans are stored as lowercase "true"/"false", which the string
                // comparison in the bank-show pass relies on.
                r.Add(new XAttribute("IsMark", (string)r.Element("Mark") == "1"));
                r.Add(new XAttribute("IsReadOnly", (string)r.Element("RW") == "R"));
                r.Add(new XAttribute("IsModified", "false"));

                // Modified Bit content: [4:0]-> [4:0], start:0, Mask:0x1F
                //                       [0]-> [0], start:0, Mask:0x1

                XElement bit = r.Element("Bit");
                // Bit text is either [high:low] or [bit]; group 1 is the high or only bit, and the
                // optional group 2 is the low bit.
                Match m = Regex.Match(bit.Value, @"\[(\d+)(?::(\d+))?\]");
                int bitMask = 1;  // defalut for 1, [0]
                int start;
                // For a range, start is the low bit and bitMask holds the field width: [7:4] gives
                // start 4 and width 4, while a single [3] gives start 3 and width 1.
                if (m.Groups[2].Success)
                {
                    start = Int32.Parse(m.Groups[2].Value);
                    bitMask = Int32.Parse(m.Groups[1].Value) - start + 1;
                }
                else
                {
                    start = Int32.Parse(m.Groups[1].Value);
                }
                // Mask is width-many ones shifted to start: [7:4] gives ((1<<4)-1)<<4 = 0xF0,
                // [4:0] gives 0x1F, and [3] gives 0x08.
                bit.Add(new XAttribute("Start", start),
                        new XAttribute("Mask", ((1u << bitMask) - 1u) << start));


                // The Default column becomes the register's Value; a register without one starts
                // at 0.
                XElement value = r.Element("Default");
                if (value == null)
                    r.Add(new XElement("Value", 0)); //0 for rest value default
                else
                    value.Name = "Value";

                value = r.Element("Value");
                // HexValue is the lowercase hex of Value with at least two digits, e.g. 10 gives
                // "0a"; UpdateBankToDevice converts it back into Value before writing.
                value.Add(new XAttribute("HexValue", ((uint)value).ToString("x2")));
            }

            // Modify address form UI element to "int"
            foreach (XElement r in root.Descendants("Address"))
            {
                // Address text may be decimal or 0x-prefixed hex and is normalised to decimal:
                // "0x1A" becomes "26" with HexValue "1a" and DecValue "26". A value above 255
                // overflows the byte conversion, and the whole build fails.
                byte addr = Convert.ToByte(r.Value, r.Value.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase) ? 16 : 10);
                r.Value = addr.ToString();
                r.Add(new XAttribute("HexValue", ((uint)r).ToString("x2")));
                r.Add(new XAttribute("DecValue", ((uint)r).ToString()));
            }

            //bank show
            foreach (XElement bank in root.Elements("Bank"))
            {
                // A bank is shown when at least one of its registers has IsMark false; a bank
                // whose registers are all marked, or that has none, stays hidden.
                foreach (XElement r in bank.Elements("Register"))
                {
                    if (r.Attribute("IsMark").Value == "false")
                    {
                        bank.Attribute("IsShow").Value = "true";
                        break;
                    }
                }
            }
            return root;
        }



        /// <summary>
        /// Reads register values into the table. The Before and After device handlers bracket the
        /// whole read, and After still runs when the read throws, including when Root is null.
        /// </summary>
        private void UpdateBankFromDevice(bool readAll = false)
        {
            try
            {
                if (RegTable.Model.DevWrapper.BeforeFromDviceHandler != null)
                    RegTable.Model.DevWrapper.BeforeFromDviceHandler();
                this.UpdateBankFromDevice(from bank in Root.Elements("Bank")
                                          select bank, readAll);
                if (RegTable.Model.DevWrapper.AfterFromDviceHandler != null)
                    RegTable.Model.DevWrapper.AfterFromDviceHandler();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                if (RegTable.Model.DevWrapper.AfterFromDviceHandler != null)
                    RegTable.Model.DevWrapper.AfterFromDviceHandler();
            }
        }
        /// <summary>
        /// Holds the Root lock with Root_Changed detached while it rewrites Value elements, so
        /// values read back are not flagged as modified; the handler is reattached at the end.
        /// </summary>
        private void UpdateBankFromDevice(IEnumerable<XElement> banks, bool readAll = false)
        {
            Application app = Application.Current;

            lock (this.Root)
            {
                // Remove previously attached event handler
                this.Root.Changed -= Root_Changed;

                // Update source from device
                foreach (var bank in banks)
                {
                    int bankAddr = (int)bank.Attribute("Index");
                    // When a single bank was requested, every other bank is skipped.
                    if (updateBank != -1)
                    {
                        if (bankAddr != updateBank)
                            continue;
                    }
                    // Selects the bank through BANK_ADDR before any of its registers is read.
                    this.ds.reg_write(BANK_ADDR, bankAddr);
                    int step = 0;
                    int bufLen = 256;
                    int t_data = 0;
                    // In full-read mode, one burst call on the bank's first register fetches 256
                    // entries starting at address 0, and the bank's remaining registers reuse that
                    // buffer.
                    int[] regBuf = new int[bufLen];
                    int btaddr = 0;
                    foreach (XElement r in bank.Elements("Register"))
                    {
                        bool modified = (bool)r.Attribute("IsModified");
                        bool readOnly = (bool)r.Attribute("IsReadOnly");
                        // Without readAll, only registers that are modified or read-only are
                        // refreshed, each with its own read; with readAll, every register comes
                        // from the burst buffer.
                        if (readAll == false && modified == false && readOnly == false)
                            continue;
                        else if (readAll == true)
                        {
                            if (step == 0)
                            {
                                this.ds.reg_readBurst(btaddr, bufLen, ref regBuf);
                                step = 1;
                            }
                            int addr = (int)r.Element("Address");
                            int start = (int)r.Element("Bit").Attribute("Start");
                            // Only the low eight bits of Mask are kept, so only fields within bits
                            // 0 to 7 are extracted.
                            byte mask = (byte)(uint)r.Element("Bit").Attribute("Mask");
                            // Field extraction example: register byte 0xB6 with Mask 0xF0 and
                            // Start 4 gives 0xB0 >> 4 = 11, stored as Value "11" and HexValue
                            // "0b".
                            t_data = regBuf[addr] & mask;
                            t_data = t_data >> start;
                            string valueString = t_data.ToString();
                            XElement valueElement = r.Element("Value");
                            if (valueElement.Value != valueString)  // trigger Changed event will cause update from and another write. Only when value change will trigger event
                            {
                                Action action = new Action(() =>
                                {
                                    valueElement.Value = valueString;
                                    valueElement.Attribute("HexValue").Value = ((uint)valueElement).ToString("x2");
                                });
                                // The update runs synchronously through the application's
                                // dispatcher under WPF, and directly when Application.Current is
                                // null.
                                if (app == null)
                                    action();
                                else
                                    app.Dispatcher.Invoke(action);
                            }
                        }
                        else
                        {
                            // Per-register path: reads only this register's address and applies
                            // the same mask and shift as the burst path.
                            int cursor = 0;
                            int addr = (int)r.Element("Address");
                            this.ds.reg_read(addr, ref cursor);

                            int start = (int)r.Element("Bit").Attribute("Start");
                            byte mask = (byte)(uint)r.Element("Bit").Attribute("Mask");
                            cursor = cursor & mask;
                            cursor = cursor >> start;
                            string valueString = cursor.ToString();
                            XElement valueElement = r.Element("Value");
                            if (valueElement.Value != valueString)  // trigger Changed event will cause update from and another write. Only when value change will trigger event
                            {
                                Action action = new Action(() =>
                                {
                                    valueElement.Value = valueString;
                                    valueElement.Attribute("HexValue").Value = ((uint)valueElement).ToString("x2");
                                });
                                if (app == null)
                                    action();
                                else
                                    app.Dispatcher.Invoke(action);
                            }
                        }
                    }
                }
                this.Root.Changed += Root_Changed;
            }
        }

        /// <summary>
        /// Writes table values to the device, bracketed by the same Before and After handlers as a
        /// read; After is also called on failure.
        /// </summary>
        private void UpdateBankToDevice(bool writeAll = false)
        {
            try
            {
                if (RegTable.Model.DevWrapper.BeforeFromDviceHandler != null)
                    RegTable.Model.DevWrapper.BeforeFromDviceHandler();
                this.UpdateBankToDevice(from bank in Root.Elements("Bank")
                                        select bank, writeAll);
                if (RegTable.Model.DevWrapper.AfterFromDviceHandler != null)
                    RegTable.Model.DevWrapper.AfterFromDviceHandler();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                if (RegTable.Model.DevWrapper.AfterFromDviceHandler != null)
                    RegTable.Model.DevWrapper.AfterFromDviceHandler();
            }
        }
        /// <summary>
        /// Runs under the Root lock with Root_Changed detached, so the Value normalisation below is
        /// not recorded as an edit.
        /// </summary>
        private void UpdateBankToDevice(IEnumerable<XElement> banks, bool writeAll = false)
        {
            Application app = Application.Current;
            lock (this.Root)
            {
                // Remove previously attached event handler
                this.Root.Changed -= Root_Changed;

                // Update source to device
                foreach (var bank in banks)
                {
                    int bankAddr = (int)bank.Attribute("Index");
                    if (updateBank != -1)
                    {
                        if (bankAddr != updateBank)
                            continue;
                    }
                    this.ds.reg_write(BANK_ADDR, bankAddr);
                    foreach (XElement r in bank.Elements("Register"))
                    {
                        bool modified = (bool)r.Attribute("IsModified");
                        bool readOnly = (bool)r.Attribute("IsReadOnly");
                        // Unless writeAll is set, only registers that are modified and writable
                        // are sent. IsModified is not reset afterwards, so an edited register is
                        // sent again on every later write.
                        if (writeAll == false && (modified == false || readOnly == true))
                            continue;

                        try
                        {
                            // HexValue is the source for the write: its hex text is converted back
                            // into a decimal Value, e.g. "1f" becomes "31". Text that is not a
                            // valid byte leaves Value as it was.
                            r.Element("Value").Value = Convert.ToByte(r.Element("Value").Attribute("HexValue").Value, 16).ToString();
                        }
                        catch { }


                        int cursor = 0;


                        int addr = (int)r.Element("Address");
                        int adrvalue = (int)r.Element("Value");


                        int start = (int)r.Element("Bit").Attribute("Start");
                        byte mask = (byte)(uint)r.Element("Bit").Attribute("Mask");
                        // Read-modify-write keeps the other bits of a shared register. With
                        // current byte 0xB6, Mask 0xF0, Start 4 and Value 3, the field is cleared
                        // to 0x06, then 3<<4 = 0x30 is ORed in, writing 0x36. Value bits beyond
                        // the field width are cut off by the mask.
                        this.ds.reg_read(addr, ref cursor);
                        cursor &= (byte)(~mask);
                        cursor |= (byte)((adrvalue << start) & mask);
                        this.ds.reg_write(addr, cursor);


                    }
                }
                this.Root.Changed += Root_Changed;
            }
        }

        /// <summary>
        /// Records edits. Setting an element's Value adds a new text node, so an Add change whose
        /// sender is the text inside a Value marks its Register as modified and refreshes HexValue
        /// from the new text.
        /// </summary>
        private void Root_Changed(object sender, XObjectChangeEventArgs e)
        {
            // sender is value element
            if (e.ObjectChange == XObjectChange.Add)
            {
                // Walks from the text node up to its Value element and then to the Register.
                XElement r = (sender as XText).Parent.Parent;
                r.Attribute("IsModified").Value = "true";
                XElement value = r.Element("Value");
                string valueString = (string)value;

                int intValue = 0;
                // If the new text cannot be parsed, the register stays marked modified but
                // HexValue keeps its old content.
                if (!HelperLib.ParseNumberString(valueString, out intValue))
                    return;
                // Changing an attribute raises a Value change rather than Add, so this update does
                // not re-enter this branch.
                value.Attribute("HexValue").Value = intValue.ToString("x2");
            }
        }

        /// <summary>
        /// Reads every bank with a full burst read and clears any single-bank selection.
        /// </summary>
        public void doReadReg()
        {
            updateBank = -1;
            UpdateBankFromDevice(true);
        }

        /// <summary>
        /// Reads only the given bank; that selection persists for later refreshes until another
        /// read or write call changes it.
        /// </summary>
        public void doReadReg(int bank)
        {
            updateBank = bank;
            UpdateBankFromDevice(true);
        }

        /// <summary>
        /// Writes only modified, writable registers across all banks.
        /// </summary>
        public void doWriteReg()
        {
            updateBank = -1;
            UpdateBankToDevice(false);
        }

        /// <summary>
        /// Same, limited to the given bank, which also becomes the bank used by later refreshes.
        /// </summary>
        public void doWriteReg(int bank)
        {
            updateBank = bank;
            UpdateBankToDevice(false);
        }

        /// <summary>
        /// Replays register lists from an .asc file. Column 0 holds hex addresses or DL, column 1
        /// holds hex values or delay milliseconds, and an optional column 2 holds hex bit masks.
        /// Rows are sent in order, so a bank-select row such as "7F 03" written by doSaveReg takes
        /// effect before the rows after it.
        /// </summary>
        public void processAscCommands(DevWrapper ds, List<string>[] registers)
        {
            int cursor = 0;
            int i = 0;
            int count = registers[0].Count;
            int count1 = registers[1].Count;
            int count2 = 0;
            if (registers.Length == 3)
                count2 = registers[2].Count;

            // Nothing is sent when the address and value columns differ in length.
            if (count == count1)
            {
                for (i = 0; i < count; i++)
                {
                    // A DL row is a pause: its second column is parsed as decimal milliseconds and
                    // the thread sleeps that long, e.g. DL 10 waits 10 ms.
                    if (registers[0][i] != "DL")
                    {
                        int addr = int.Parse(registers[0][i], System.Globalization.NumberStyles.HexNumber);
                        int value = int.Parse(registers[1][i], System.Globalization.NumberStyles.HexNumber);

                        // The mask column applies only when it has as many rows as the address
                        // column; otherwise every row is a plain write.
                        if (count == count2)
                        {
                            if (registers[2][i] != "")
                            {
                                cursor = 0;
                                uint bitMask = uint.Parse(registers[2][i], System.Globalization.NumberStyles.HexNumber);
                                ds.reg_read((byte)addr, ref cursor);
                                // Masked rows keep the bits outside the mask: device byte 0xB6,
                                // mask 0x0F and value 0x05 give (0xB6 & 0xF0) | 0x05 = 0xB5. An
                                // empty mask cell means a plain write.
                                cursor &= (byte)(~((byte)bitMask & 0xFF));
                                cursor |= ((byte)value & (byte)bitMask);
                                value = (byte)cursor;
                            }
                            ds.reg_write((byte)addr, (byte)value);
                        }
                        else
                            ds.reg_write((byte)addr, (byte)value);

                        Trace.TraceInformation("processAscCommands: {0:X} {1:X}", addr, value);
                    }
                    else
                    {
                        int delay = int.Parse(registers[1][i]);
                        System.Threading.Thread.Sleep(delay);
                    }
                }
            }
        }

        /// <summary>
        /// Loads an .asc file chosen by the user, replays it through the DevWrapper and then
        /// rereads the table. The Before and After handlers wrap the whole operation, and the
        /// reread calls them again, nested inside.
        /// </summary>
        public void doLoadReg()
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            dlg.Filter = "(.asc)|*.asc";
            var result = dlg.ShowDialog();
            if (result.Value == true)
            {
                if (DevWrapper.BeforeFromDviceHandler != null)
                    DevWrapper.BeforeFromDviceHandler();
                AscReader ar = new AscReader();
                string fileName = dlg.FileName;
                bool type = false;
                var regs = ar.LoadString(fileName, ref type);
                processAscCommands(this.ds, regs);
                // The reread uses readAll and honours updateBank, so after a single-bank read only
                // that bank is refreshed.
                UpdateBankFromDevice(true);
                if (DevWrapper.AfterFromDviceHandler != null)
                    DevWrapper.AfterFromDviceHandler();

                MessageBox.Show("Load finished.");
            }
        }

        /// <summary>
        /// Saves the live register contents, not the table's values, to an .asc file as two-digit
        /// hex pairs. Each bank gets a select line such as "7F 03", followed by one line such as
        /// "1A 36" per writable register.
        /// </summary>
        public void doSaveReg()
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
            dlg.Filter = "(.asc)|*.asc";
            var result = dlg.ShowDialog();
            // Process save file dialog box results
            if (result.Value == true)
            {
                try
                {
                    if (DevWrapper.BeforeFromDviceHandler != null)
                        DevWrapper.BeforeFromDviceHandler();
                    FileStream fStream = File.Create(dlg.FileName);
                    StreamWriter writer = new StreamWriter(fStream);

                    // Every bank is saved, regardless of updateBank.
                    foreach (var bank in Root.Elements("Bank"))
                    {
                        // Only a repeat of the immediately previous address is skipped, so
                        // registers split into several consecutive field entries are written once.
                        int lastAddr = -1;  // use for resored repeated register
                        int bankAddr = (int)bank.Attribute("Index");
                        // The bank is selected before its registers are read, and the matching
                        // line in the file makes a later replay address the same bank.
                        this.ds.reg_write(BANK_ADDR, bankAddr);
                        writer.WriteLine(string.Format("{0:X2} {1:X2}", BANK_ADDR, bankAddr));
                        foreach (XElement r in bank.Elements("Register"))
                        {
                            int addr = (int)r.Element("Address");
                            // Read-only registers are left out of the file.
                            if ((bool)(r.Attribute("IsReadOnly")) || addr == lastAddr)
                                continue;
                            int data = 0;
                            this.ds.reg_read(addr, ref data);
                            writer.WriteLine(string.Format("{0:X2} {1:X2}", addr, (ushort)data));
                            lastAddr = addr;
                        }
                    }
                    writer.Flush();
                    writer.Close();
                    fStream.Close();
                    if (DevWrapper.AfterFromDviceHandler != null)
                        DevWrapper.AfterFromDviceHandler();
                }
                catch (Exception ex)
                {
                    // On failure, the After handler still runs and the error is shown, and no
                    // success message follows.
                    if (DevWrapper.AfterFromDviceHandler != null)
                        DevWrapper.AfterFromDviceHandler();
                    MessageBox.Show("Save failed: " + ex.Message);
                    return;
                }

                MessageBox.Show("Save finished.");
            }

        }
    }
}
