/*
 * Builds register-map XML from spreadsheets read through LinqToExcel, keeps an XML cache in the
 * working path, and produces encoded copies of the result. Callers must set the working path
 * first, because every load or generate method returns early while it is empty. CheckDBEngine
 * picks the Jet or Ace engine once and caches the choice for all later files.
 * GetAllSheetNamesByString finds and orders the bank sheets, each row is normalised through
 * RootXml, and the rows become Register elements under one element per bank. The xml field is both
 * the result and the state kept between calls: the getters return it, and a method that exits
 * early hands back whatever document an earlier call left there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LinqToExcel;
using System.IO;
using LinqToExcel.Domain;
using LinqToExcel.Query;


namespace RegTable.Model
{
    /// <summary>
    /// Converts register-map spreadsheets into one XDocument rooted at "Root", tagged with the
    /// source file's MD5. Each generation from a spreadsheet starts a fresh document, so banks and
    /// the MD5 attribute do not carry over between calls on one object.
    /// </summary>
    class LinqXml
    {
		XNamespace xmlns;
        /// <summary>
        /// Declared as the xsi prefix on every Root element this class builds, including the empty
        /// document created after a failed parse.
        /// </summary>
        XNamespace xsi;
		/// <summary>
		/// The current result. Generators assign a new document here instead of editing the old
		/// one, so a document already returned to a caller is not changed by later loads.
		/// </summary>
		XDocument xml;

        const int bankNum = 100;

        // engine check
        const int DBENGINE_UNKNOWN = -1;
        /// <summary>
        /// Engine codes equal the probe loop index in CheckDBEngine (0 tries Jet, 1 tries Ace),
        /// which lets the loop store i directly as the result.
        /// </summary>
        const int DBENGINE_JET = 0;
        const int DBENGINE_ACE = 1;
        /// <summary>
        /// Cached result of CheckDBEngine. It stays at -1 until a probe succeeds, so a failed probe
        /// is repeated on the next call.
        /// </summary>
        private int dbEngine = DBENGINE_UNKNOWN;

        // working path
        private string workingPath = "";

		/// <summary>
		/// Starts with an empty Root that carries only the xsi declaration. The getters return this
		/// document if the first load exits early.
		/// </summary>
		public LinqXml()
		{
			xmlns = XNamespace.Get("http://ns.hr-xml.org/2007-04-15");
            xsi = XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance");
            xml = new XDocument(new XElement("Root",new XAttribute(XNamespace.Xmlns + "xsi", xsi) ));                
		}

        /// <summary>
        /// Keeps only the directory of the given file path, e.g. "C:\maps\chip.xls" gives
        /// "C:\maps". A bare file name with no directory gives an empty string, which every method
        /// here treats as unset.
        /// </summary>
        public void SetWorkingPath( string fullPathString )
        {
            workingPath = Path.GetDirectoryName( fullPathString );
        }

        public string GetWorkingPath()
        {
            return this.workingPath;
        }

        /// <summary>
        /// Tries Jet first and Ace second, and stops at the first engine that reads the probe sheet
        /// as expected. Once an engine is found, later calls return it without opening any file.
        /// </summary>
        public int CheckDBEngine()
        {
            if (dbEngine == DBENGINE_UNKNOWN)
            {
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        // The probe workbook path is relative to the process's current directory,
                        // not to the working path.
                        ExcelQueryFactory excel = new ExcelQueryFactory(".\\Parse.try");

                        if (i == 0)
                            excel.DatabaseEngine = DatabaseEngine.Jet;
                        else
                            excel.DatabaseEngine = DatabaseEngine.Ace;

                        // An engine is accepted only if sheet bank0 yields exactly 6 rows. Any
                        // other count, or an exception thrown while opening or counting, moves on
                        // to the next engine.
                        var xmlQuery = excel.Worksheet<RootXml>("bank0");

                        // A null query ends probing altogether and leaves the engine unknown.
                        if (xmlQuery == null) break;

                        if (xmlQuery.Count() == 6)
                        {
                            dbEngine = i;
                            break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            // Callers map 0 to Jet and every other value to Ace, including -1 when both probes
            // failed.
            return dbEngine;
        }

        /// <summary>
        /// Returns the field after generation, so a missing file or an unset working path gives
        /// back the previous document unchanged.
        /// </summary>
        public XDocument GetXmlFromExcel( string fileName )
        {
            GenXmlFromExcel( fileName );
            return xml;
        }
        /// <summary>
        /// Returns the field, which is replaced only when decryption yields a Root carrying an MD5
        /// attribute.
        /// </summary>
        public XDocument GetXmlFromEncryptedFile( string fileName )
        {
            GenXmlFromEncryptedFile(fileName);
            return xml;
        }

        /// <summary>
        /// Pairs a worksheet name with the bank number parsed from it, so that sheets can be
        /// ordered by number instead of by their position in the workbook.
        /// </summary>
        public class SheetBankName
        {
            public string sheetName;
            public int bankIndex;

            public SheetBankName(string sheetNameIn, int bankIndexIn)
            {
                sheetName = sheetNameIn;
                bankIndex = bankIndexIn;
            }
        }
        /// <summary>
        /// Returns the sheets whose names start with the prefix and carry a parsable bank number,
        /// in ascending order of that number. Names that do not match, or whose number fails to
        /// parse, are dropped without error, so an empty list means no bank sheets were found.
        /// </summary>
        public List<SheetBankName> GetAllSheetNamesByString(string sheetFrontName, ExcelQueryFactory excelIn)
        {
            string[] splitStr = null;
            string bankIndexStr = "";
            string afterString = "";

            int bankIndex = 0;

            List<string> allSheetNames = excelIn.GetWorksheetNames().ToList();
            List<SheetBankName> allBanksSortable = new List<SheetBankName>();

            foreach (string item in allSheetNames)
            {


                // The prefix must sit at position 0, so "OldBank1", which contains "Bank" at
                // position 3, is skipped. The comparison is case-sensitive.
                int hasBankPrefix = item.IndexOf(sheetFrontName);
                if (hasBankPrefix != -1)
                {
                    if (hasBankPrefix != 0)
                    {

                    }
                    else
                    {
                        // Reset for each name so a value from the previous sheet cannot leak into
                        // this one.
                        afterString = "";
                        bankIndex = 0;
                        splitStr = item.Split('_');

                        // With no underscore, the rest of the name after the prefix must be a
                        // number. "Bank3" gives 3, while "BankA" fails TryParse and is dropped.
                        if (splitStr.Length == 1)
                        {
                            afterString = item.Remove(0, sheetFrontName.Length);
                            if (Int32.TryParse(afterString, out bankIndex))
                            {
                                allBanksSortable.Add(new SheetBankName(item, bankIndex));
                            }
                        }
                        else if (splitStr.Length == 2)
                        {
                            // With one underscore, the number sits between the prefix and the
                            // underscore. "Bank2_Misc" gives 2, while "Bank_5" leaves an empty
                            // string and is dropped.
                            afterString = splitStr[0].Remove(0, sheetFrontName.Length);
                            if (Int32.TryParse(afterString, out bankIndex))
                            {
                                allBanksSortable.Add(new SheetBankName(item, bankIndex));
                            }
                        }
                        else if (splitStr.Length >= 2)
                        {
                            // This branch is reached only with three or more parts, since two
                            // parts are handled above. The number is then the second part, so
                            // "Bank_5_Tx" gives 5.
                            if (Int32.TryParse(splitStr[1], out bankIndex))
                            {
                                allBanksSortable.Add(new SheetBankName(item, bankIndex));
                            }
                        }


                    }
                }
                else
                {

                }

            }

            // Sorts by number, not by text, so Bank10, Bank2 and Bank1 come out as 1, 2, 10.
            // OrderBy is stable, so sheets that share an index keep the order GetWorksheetNames
            // returned them in.
            allBanksSortable = allBanksSortable.OrderBy(x => x.bankIndex).ToList();

            return allBanksSortable;
        }

        /// <summary>
        /// Values reported through the ref errorCode parameter of the two Generate methods. Each of
        /// those methods sets NO_ERROR first and overwrites it at the first failure it meets.
        /// </summary>
        public const int ERRNO_ENCRYPT_UNKNOWN = 0;
        public const int ERRNO_ENCRYPT_NO_ERROR = 1;
        public const int ERRNO_ENCRYPT_XLS_NOT_EXIST = 2;
        public const int ERRNO_ENCRYPT_WORKING_PATH_NOT_EXIST = 3;
        public const int ERRNO_ENCRYPT_PARSING_EXCEPTION = 4;
        public const int ERRNO_ENCRYPT_PARSING_IOEXCEPTION = 5;
        /// <summary>
        /// Parses the bank sheets the same way GenXmlFromExcel does but never consults the cache.
        /// It then saves a plain XML copy to the working path and derives the encoded files from
        /// it.
        /// </summary>
        public XDocument GenerateEncryptedFileFromExcel( string fileName, ref int errorCode )
        {
            errorCode = ERRNO_ENCRYPT_NO_ERROR;

            // check valid excel
            if (System.IO.File.Exists(fileName) == false)
            {
                errorCode = ERRNO_ENCRYPT_XLS_NOT_EXIST;
                // Both precondition failures return before the document is rebuilt, so the caller
                // gets the previous xml, which is the constructor's empty Root on first use.
                return xml;
            }

            // check valid working path
            if (this.workingPath == "")
            {       
                errorCode = ERRNO_ENCRYPT_WORKING_PATH_NOT_EXIST;
                return xml;
            }

            try
            {

                // get extools.xml
                ExcelQueryFactory excel = new ExcelQueryFactory(fileName);

                // The engine choice comes from the shared cached probe, not from this file. Any
                // value other than 0 selects Ace.
                int tmp = CheckDBEngine();
                
                // set database engine
                if (tmp == 0)
                    excel.DatabaseEngine = DatabaseEngine.Jet;
                else
                    excel.DatabaseEngine = DatabaseEngine.Ace;

                // generate MD5 and save to the root area
                EncoderApi encoder = new EncoderApi();
                string MD5Str = encoder.CalculateMD5( fileName );
                xml = new XDocument(new XElement("Root", new XAttribute(XNamespace.Xmlns + "xsi", xsi)));
                XElement rootnode = xml.Element("Root");
                XAttribute newatt = new XAttribute("MD5", MD5Str);
                // The document is rebuilt on each call, so the MD5 attribute is added only once.
                rootnode.Add(newatt);

                // Banks are visited in ascending index order, so the Bank elements appear sorted
                // in the output.
                List<SheetBankName> allBanksSortable = GetAllSheetNamesByString("Bank", excel);

                ExcelQueryable<RootXml> xmlQuery;
                for (int i = 0; i < allBanksSortable.Count; i++)
                {

                    xmlQuery = excel.Worksheet<RootXml>(allBanksSortable[i].sheetName.ToString() );
                    // A null or empty sheet ends the loop, so any banks after it are left out even
                    // if they hold rows.
                    if (xmlQuery == null) break;
                    if (xmlQuery.Count() == 0) break;

                    // select the ones whose name colume has something
                    var element = from c in xmlQuery
                                    where !string.IsNullOrEmpty(c.Name)
                                    select c;

                    // Rows with a blank Name were already filtered out by the query above. Each
                    // remaining row is normalised in place before it is collected.
                    List<RootXml> processsedElement = new List<RootXml>();
                    foreach ( var item in element )
                    {

                        // The lowercase "address" column, when filled, overrides "Address", so
                        // either header spelling works.
                        if (item.AddressL != null)
                        {
                            item.Address = item.AddressL;
                        }

                        const string addrPrefix = "Addr";
                        if (item.Address != null)
                        {
                            // An "Addr"-prefixed value is reduced to a plain decimal number, e.g.
                            // "Addr0012" becomes "12". Text after the prefix that is not an
                            // unsigned 32-bit number makes Convert throw, which aborts the whole
                            // parse with PARSING_EXCEPTION.
                            if (item.Address.IndexOf(addrPrefix) >= 0)
                            {
                                item.Address = item.Address.Substring(addrPrefix.Length);
                                item.Address = String.Format( "{0}", Convert.ToUInt32(item.Address));
                            }
                        }

                        // A filled "R/W" column overrides "RW" in the same way.
                        if (item.RW_S != null)
                        {
                            item.RW = item.RW_S;
                        }

                        // A missing decimal default is derived from the hex column, so "1F" gives
                        // "31" and a blank hex cell gives "0". An invalid hex string throws and
                        // aborts the parse.
                        if (item.Default == null)
                        {
                            item.Default = 
                                String.IsNullOrWhiteSpace(item.DefaultHex) ? 
                                "0" : 
                                String.Format( "{0}", Convert.ToUInt32(item.DefaultHex, 16));
                        }

                        if (item.Mark == null)
                        {
                            item.Mark = "0";
                        }

                        processsedElement.Add(item);

                    }

                    // The element name comes from the parsed index, so sheet "Bank2_Misc" becomes
                    // Bank2. Two sheets with the same index produce two sibling elements of that
                    // name.
                    var bankX = new XElement("Bank" + allBanksSortable[i].bankIndex.ToString(),
                                from el in processsedElement
                                select new XElement("Register",
                                    new XElement("Address", el.Address),
                                    new XElement("Name", el.Name),
                                    new XElement("Bit", el.Bit),
                                    new XElement("RW", el.RW),
                                    new XElement("Default", el.Default),
                                    new XElement("Description", el.Description),
                                    new XElement("Mark", el.Mark)
                                    )
                                );

                    xml.Element("Root").Add(bankX);

                }

            }
            catch (Exception e)
            {
                // IOException and any other exception are reported, and nothing is saved or
                // encrypted.
                if (e is IOException)
                {
                    // Returning here means xml may already hold the MD5 and any banks added before
                    // the failure.
                    errorCode = ERRNO_ENCRYPT_PARSING_IOEXCEPTION;
                    return xml;
                }
                errorCode = ERRNO_ENCRYPT_PARSING_EXCEPTION;
                return xml;
            }

            // Save runs outside the try, so a failure while writing this copy, or in the encoder
            // calls below, propagates to the caller instead of becoming an error code.
            xml.Save( workingPath + "\\dont_copy_me_to_customer.xml" );

            // Every failure path has returned before this point, so this test always passes here.
            if (errorCode == ERRNO_ENCRYPT_NO_ERROR)
            {
                // encrypt and save encrypted file
                EncoderApi encoder = new EncoderApi();
                // Writes an AES-encoded copy of the saved XML and a second copy through
                // PixEncrypt. It then passes that second copy to PixDecrypt, which writes another
                // XML file beside them.
                encoder.AESEncrypt( workingPath + "\\dont_copy_me_to_customer.xml", workingPath + "\\evvivio.en", EncoderApi.IVOption.IVOptionPadding);
                encoder.PixEncrypt( workingPath + "\\dont_copy_me_to_customer.xml", workingPath + "\\evvivio");
                encoder.PixDecrypt( workingPath + "\\evvivio", workingPath + "\\decrypt_from_evvivio.xml");
            }

            // here is the end
            return xml;
        }

        /// <summary>
        /// Follows the same flow for a single-sheet layout. Only worksheet WorkSheet1 is read, and
        /// its rows go under one element instead of one element per bank.
        /// </summary>
        public XDocument GenerateEncryptedFileFromMobileNetExcel(string fileName, ref int errorCode)
        {
            errorCode = ERRNO_ENCRYPT_NO_ERROR;

            // check valid excel
            if (System.IO.File.Exists(fileName) == false)
            {
                errorCode = ERRNO_ENCRYPT_XLS_NOT_EXIST;
                return xml;
            }

            // check valid working path
            if (this.workingPath == "")
            {
                errorCode = ERRNO_ENCRYPT_WORKING_PATH_NOT_EXIST;
                return xml;
            }

            try
            {

                // get extools.xml
                ExcelQueryFactory excel = new ExcelQueryFactory(fileName);

                // Uses the same shared engine probe as the bank-sheet generator.
                int tmp = CheckDBEngine();

                // set database engine
                if (tmp == 0)
                    excel.DatabaseEngine = DatabaseEngine.Jet;
                else
                    excel.DatabaseEngine = DatabaseEngine.Ace;

                // A null or empty sheet is reported as a parse error. These checks run before the
                // document is rebuilt, so the previous xml is returned and nothing is saved.
                var xmlQuery = excel.Worksheet<RootXmlMobileNet>("WorkSheet1");
                if (xmlQuery == null)
                {
                    errorCode = ERRNO_ENCRYPT_PARSING_EXCEPTION;
                    return xml;
                }
                if (xmlQuery.Count() == 0)
                {
                    errorCode = ERRNO_ENCRYPT_PARSING_EXCEPTION;
                    return xml;
                }

                // generate MD5 and save to the root area
                EncoderApi encoder = new EncoderApi();
                string MD5Str = encoder.CalculateMD5(fileName);
                xml = new XDocument(new XElement("Root", new XAttribute(XNamespace.Xmlns + "xsi", xsi)));
                XElement rootnode = xml.Element("Root");
                XAttribute newatt = new XAttribute("MD5", MD5Str);
                rootnode.Add(newatt);

                var allContent = from c in xmlQuery
                              select c;

                // select the ones whose name colume has something
                List<RootXmlMobileNet> element = new List<RootXmlMobileNet>();
                foreach (var item in allContent)
                {

                    if (item.RegisterName != null)
                    {
                        {
                            // Splitting on both brackets separates the name from the bit range.
                            // "CTRL[7:0]" gives the parts "CTRL", "7:0" and "", so the name
                            // becomes "CTRL" and the bit becomes "[7:0]". A name with no bracket
                            // sets only the pure name and keeps the bit read from its column.
                            string[] tmpString = item.RegisterName.Split( '[', ']' );
                            for (int i = 0; i < tmpString.Length; i++)
                            {
                                if (i == 0)
                                    item.RegisterPureName = tmpString[0];
                                else if (i == 1)
                                    item.RegisterPureBit = "[" + tmpString[1] + "]";
                            }
                        }
                    }
                    else
                    {
                        // A single row without a RegisterName aborts the whole sheet. The returned
                        // xml then holds Root with its MD5 and no rows, and nothing is saved.
                        errorCode = ERRNO_ENCRYPT_PARSING_EXCEPTION;
                        return xml;
                    }

                    element.Add(item);

                }

                // The element is named WorkingSheet1 whatever the worksheet is called, and
                // AssignDone is written as 0 for every row.
                var bankX = new XElement("WorkingSheet1",
                            from item in element
                            select new XElement("Register",
                                new XElement("RegisterName", item.RegisterName),
                                new XElement("RegisterPureName", item.RegisterPureName),
                                new XElement("RegisterPureBit", item.RegisterPureBit),
                                new XElement("FileLogName", item.FileLogName),
                                new XElement("Location", item.Location),
                                new XElement("Value", item.Value),
                                new XElement("RegisterBank", item.RegisterBank),
                                new XElement("Address", item.Address),
                                new XElement("Remark", item.Remark),
                                new XElement("AssignDone", "0")
                                )
                            );

                xml.Element("Root").Add(bankX);


            }
            catch (Exception e)
            {
                if (e is IOException)
                {
                    errorCode = ERRNO_ENCRYPT_PARSING_IOEXCEPTION;
                    return xml;
                }
                errorCode = ERRNO_ENCRYPT_PARSING_EXCEPTION;
                return xml;
            }

            // As in the bank-sheet generator, this save and the encoder calls below are outside
            // the try, so a failure here throws to the caller.
            xml.Save(workingPath + "\\dont_copy_me_to_customer_MobileNet.xml");

            if (errorCode == ERRNO_ENCRYPT_NO_ERROR)
            {
                // encrypt and save encrypted file
                EncoderApi encoder = new EncoderApi();
                encoder.AESEncrypt(workingPath + "\\dont_copy_me_to_customer_MobileNet.xml", workingPath + "\\evvivioMob.en", EncoderApi.IVOption.IVOptionPadding);
                encoder.PixEncrypt(workingPath + "\\dont_copy_me_to_customer_MobileNet.xml", workingPath + "\\evvivioMob");
                encoder.PixDecrypt(workingPath + "\\evvivioMob", workingPath + "\\decrypt_from_evvivioMob.xml");
            }

            // here is the end
            return xml;
        }

        /* internal part */
        public void GenXmlFromEncryptedFile( string fileName )
        {
            // check valid file
            if (System.IO.File.Exists(fileName) == false)
            {
                // Both early returns leave xml unchanged. This method never writes a cache or any
                // other file.
                return;
            }

            // check valid working path
            if (this.workingPath == "")
            {
                return;
            }

            // decrypt the file
            EncoderApi encoder = new EncoderApi();
            XDocument xmlTemp = null;
            using (MemoryStream input = new MemoryStream())
            {
                // Decryption fills xmlTemp through the ref parameter. Only a document whose Root
                // carries an MD5 attribute replaces xml. If xmlTemp stays null or has no Root, the
                // resulting exception is swallowed and xml keeps its previous content.
                encoder.AESDecrypt( fileName, input, ref xmlTemp, EncoderApi.IVOption.IVOptionPadding );
                try
                {
                    XAttribute att = xmlTemp.Element("Root").Attribute("MD5");
                    if (att != null)
                    {
                        xml = xmlTemp;
                    }
                }
                catch (Exception)
                {
                }

            }

        }
        
        /// <summary>
        /// Loads a register map through an XML cache in the working path. The cache is reused when
        /// it matches; otherwise the spreadsheet is parsed and the cache is rewritten. Unlike the
        /// Generate methods, it reports no error code and callers read the result from xml.
        /// </summary>
        public void GenXmlFromExcel(string fileName)
        {
            // first check if the excel file exists
            string storedMD5 = "";
            if (System.IO.File.Exists(fileName) == false)
            {
                return;
            }

            // check valid working path
            if (this.workingPath == "")
            {
                return;
            }

            string tmpMD5 = "";

            // The cache name is the input's base name with .xml, so "chip.xls" is cached as
            // "chip.xml" in the working path.
            string repFileName = Path.GetFileNameWithoutExtension(fileName) + ".xml";

			try
            {
                if (File.Exists(workingPath + "\\" + repFileName ))
                {

                    XDocument xmlTemp = XDocument.Load(workingPath + "\\" + repFileName);
                    XAttribute att = xmlTemp.Element("Root").Attribute("MD5");
                    if (att != null)
                        storedMD5 = att.Value;

                    // When the input is itself the cache file by name, it is accepted whenever it
                    // carries a non-empty MD5. Only file names are compared, not directories. With
                    // an empty MD5 the code falls through and tries to parse the file as a
                    // spreadsheet.
                    if (Path.GetFileName(fileName) == repFileName)
                    {
                        // retrieve if MD5 is not empty
                        if (storedMD5 != "")
                        {
                            xml = xmlTemp;
                            return;
                        }
                    }
                    else
                    {
                        EncoderApi encoderCheck = new EncoderApi();
                        // For a spreadsheet, the cache is reused only when its stored MD5 equals
                        // the file's current hash, so editing the spreadsheet forces a rebuild.
                        tmpMD5 = encoderCheck.CalculateMD5(fileName);

                        // if null or wrong calc MD5
                        if (att != null)
                        {
                            // retrieve if MD5 is equal
                            if (storedMD5 != "")
                            {
                                if (storedMD5 == tmpMD5)
                                {
                                    xml = xmlTemp;
                                    return;
                                }
                            }
                        }
                    }
                }

				// get extools.xml
                ExcelQueryFactory excel = new ExcelQueryFactory(fileName);

                // set database engine
                if (CheckDBEngine() == 0)
                    excel.DatabaseEngine = DatabaseEngine.Jet;
                else
                    excel.DatabaseEngine = DatabaseEngine.Ace;

                // generate MD5 and save to the root area
                EncoderApi encoder = new EncoderApi();
                string MD5Str = encoder.CalculateMD5( fileName );
                xml = new XDocument(new XElement("Root", new XAttribute(XNamespace.Xmlns + "xsi", xsi)));
                XElement rootnode = xml.Element("Root");
                XAttribute newatt = new XAttribute("MD5", MD5Str);
                rootnode.Add(newatt);

                // The steps from here to the end of the loop duplicate those in
                // GenerateEncryptedFileFromExcel. The cached XML and the encoded copies have the
                // same shape only while both stay in step.
                List<SheetBankName> allBanksSortable = GetAllSheetNamesByString( "Bank", excel );

                for (int i = 0; i < allBanksSortable.Count; i++)
                {

                    var xmlQuery = excel.Worksheet<RootXml>(allBanksSortable[i].sheetName.ToString());
                    if (xmlQuery == null) break;
                    // A null or empty sheet ends the loop, and later banks are omitted from the
                    // cache.
                    if (xmlQuery.Count() == 0) break;

                    // select the ones whose name colume has something
                    var element = from c in xmlQuery
                                  where !string.IsNullOrEmpty(c.Name)
                                  select c;

                    List<RootXml> processsedElement = new List<RootXml>();
                    foreach (var item in element)
                    {

                        if (item.AddressL != null)
                        {
                            item.Address = item.AddressL;
                        }

                        const string addrPrefix = "Addr";
                        if (item.Address != null)
                        {
                            if (item.Address.IndexOf(addrPrefix) >= 0)
                            {
                                item.Address = item.Address.Substring(addrPrefix.Length);
                                item.Address = String.Format("{0}", Convert.ToUInt32(item.Address));
                            }
                        }

                        if (item.RW_S != null)
                        {
                            item.RW = item.RW_S;
                        }

                        if (item.Default == null)
                        {
                            item.Default =
                                String.IsNullOrWhiteSpace(item.DefaultHex) ?
                                "0" :
                                String.Format("{0}", Convert.ToUInt32(item.DefaultHex, 16));
                        }

                        if (item.Mark == null)
                        {
                            item.Mark = "0";
                        }

                        processsedElement.Add(item);

                    }

                    var bankX = new XElement("Bank" + allBanksSortable[i].bankIndex.ToString(),
                                from el in processsedElement
                                select new XElement("Register",
                                    new XElement("Address", el.Address),
                                    new XElement("Name", el.Name),
                                    new XElement("Bit", el.Bit),
                                    new XElement("RW", el.RW),
                                    new XElement("Default", el.Default),
                                    new XElement("Description", el.Description),
                                    new XElement("Mark", el.Mark)
                                    )
                                );

                    xml.Element("Root").Add(bankX);

                }
            }
            catch (Exception)
            {
                // A malformed cache or a sheet that fails to parse leaves an empty document, so the
                // saved cache holds no MD5 and the next call rebuilds it from the spreadsheet.
                xml = new XDocument(new XElement("Root", new XAttribute(XNamespace.Xmlns + "xsi", xsi)));
            }


            // This runs after a fresh parse and also after the catch, so a failed parse overwrites
            // the cache with the empty document. Cache hits returned earlier and leave the file
            // untouched. The save is outside the try and can throw to the caller.
            xml.Save(workingPath + "\\" + repFileName );
            
        }
    }
}
