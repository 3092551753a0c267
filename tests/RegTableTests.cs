/*
 * Tests the register table against a temporary copy of the workbook, with device reads and writes
 * sent to an in-memory board instead of hardware. The constructor sets DevWrapper's static read,
 * burst-read and write hooks before any test builds a Table, so reads return board values and
 * writes both update the board and append to a log. The tests check the XML built from the
 * workbook and its MD5-keyed cache, that edits flag registers for writing, .asc script parsing and
 * playback, and the encrypted export round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RegTable.Model;
using RegTable.ViewModel;
using Xunit;

namespace Verification.Tests
{
    public class RegTableTests
    {
        /// <summary>
        /// Indexed directly by register address, so the handlers accept addresses 0 to 255 only; a
        /// larger address throws IndexOutOfRangeException.
        /// </summary>
        private readonly int[] board = new int[256];
        /// <summary>
        /// Write log in call order, one "AA VV" entry per write in two-digit uppercase hex; writing
        /// 0xF5 to 0x11 logs "11 F5".
        /// </summary>
        private readonly List<string> writes = new List<string>();

        public RegTableTests()
        {
            // The board holds the workbook's defaults, so a table reads the same values whether its
            // bank read runs (WPF) or not (Mono: that method touches WPF's Application).
            board[0x10] = 0x0E; board[0x11] = 88; board[0x12] = 16; board[0x20] = 1;
            DevWrapper.DevReadHandler = (int addr, ref int val) => { val = board[addr]; return 0; };
            // Array.Copy does not resize, so the caller's val must already hold at least length
            // entries.
            DevWrapper.DevReadBurstHandler = (int addr, int length, ref int[] val) => { Array.Copy(board, addr, val, 0, length); return 0; };
            DevWrapper.DevWriteHandler = (addr, val) => { board[addr] = val; writes.Add($"{addr:X2} {val:X2}"); return 0; };
        }

        /// <summary>
        /// A fresh GUID-named folder per call keeps the cache and export files that Table writes
        /// beside the workbook from leaking between tests.
        /// </summary>
        private static string WorkbookFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Excel", "RegisterMap.xlsx"), Path.Combine(dir, "RegisterMap.xlsx"));
            return dir;
        }

        /// <summary>
        /// Single throws when no register, or more than one, has the name, so each lookup also
        /// checks that the name is unique.
        /// </summary>
        private static XElement Register(Table table, string name)
        {
            return table.Root.Descendants("Register").Single(r => (string)r.Element("Name") == name);
        }

        [Fact]
        public void WorkbookBecomesTheRegisterTableCachedByItsMd5()
        {
            string dir = WorkbookFolder();
            Table table = new Table(dir);

            Assert.Equal(new[] { "Bank0:0", "Bank1:1" }, table.Root.Elements("Bank").Select(b => b.Attribute("Name").Value + ":" + b.Attribute("Index").Value));
            Assert.Equal(4, table.Root.Elements("Bank").First().Elements("Register").Count());
            XElement clkDiv = Register(table, "CLK_DIV");
            // Address text is decimal with a hex attribute: 16 decimal is 0x10.
            Assert.Equal("16", clkDiv.Element("Address").Value);
            Assert.Equal("10", clkDiv.Element("Address").Attribute("HexValue").Value);
            Assert.Equal("2", clkDiv.Element("Bit").Attribute("Start").Value);
            // A mask of 28 is binary 11100, a three-bit field starting at bit 2, which agrees with
            // Start.
            Assert.Equal("28", clkDiv.Element("Bit").Attribute("Mask").Value);
            Assert.Equal("3", clkDiv.Element("Value").Value);
            Assert.Equal("1", Register(table, "TEST_PAT").Element("Bit").Attribute("Mask").Value);
            // A numeric address cell comes through as the text the sheet shows.
            Assert.Equal("32", Register(table, "EXPO_H").Element("Address").Value);
            Assert.Equal("true", Register(table, "CHIP_ID").Attribute("IsReadOnly").Value);
            Assert.Equal("true", Register(table, "RESERVED").Attribute("IsMark").Value);

            string cache = Path.Combine(dir, "RegisterMap.xml");
            // The cache is keyed by the workbook's MD5, computed here the same way to compare with
            // the root attribute.
            string md5 = new EncoderApi().CalculateMD5(Path.Combine(dir, "RegisterMap.xlsx"));
            XDocument cached = XDocument.Load(cache);
            Assert.Equal(md5, cached.Root.Attribute("MD5").Value);

            // While the workbook is unchanged the cache is used as it stands.
            cached.Descendants("Name").First(n => n.Value == "MODE").Value = "CACHED";
            cached.Save(cache);
            Assert.Equal("2", Register(new Table(dir), "CACHED").Element("Value").Value);

            // A cache whose MD5 no longer matches is rebuilt from the workbook.
            cached.Root.Attribute("MD5").Value = "0";
            cached.Save(cache);
            // MODE is back after the rebuild, and the rewritten cache carries the workbook's MD5
            // again.
            Assert.NotNull(Register(new Table(dir), "MODE"));
            Assert.Equal(md5, XDocument.Load(cache).Root.Attribute("MD5").Value);
        }

        [Fact]
        public void EditingAValueMarksItsRegisterForWriting()
        {
            XElement gain = Register(new Table(WorkbookFolder()), "GAIN");
            gain.Element("Value").Value = "0x1F";
            Assert.Equal("true", gain.Attribute("IsModified").Value);
            // Hex text is lowercase with no prefix: "0x1F" becomes "1f".
            Assert.Equal("1f", gain.Element("Value").Attribute("HexValue").Value);

            // Text that is no number leaves the hex value the write would use.
            gain.Element("Value").Value = "x";
            Assert.Equal("1f", gain.Element("Value").Attribute("HexValue").Value);
        }

        private static List<string>[] LoadAsc(string fileName, out bool parseOk)
        {
            // AscReader is reached by reflection through its full type name in Table's assembly.
            // Invoke copies the out parameter back into args, so args[1] is read after the call.
            object reader = Activator.CreateInstance(typeof(Table).Assembly.GetType("RegTable.ViewModel.AscReader"));
            object[] args = { fileName, false };
            var registers = (List<string>[])reader.GetType().GetMethod("LoadString").Invoke(reader, args);
            parseOk = (bool)args[1];
            return registers;
        }

        [Fact]
        public void AscScriptWritesTheDevice()
        {
            string dir = WorkbookFolder();
            File.WriteAllText(Path.Combine(dir, "main.asc"), "// bank 1\n7F 01\n  20 0E\n11  05 mask[0F]\n\nDL 1\nLD sub.asc\n");
            File.WriteAllText(Path.Combine(dir, "sub.asc"), "21 3C // included\n");
            File.WriteAllText(Path.Combine(dir, "bad.asc"), "12 34\nZZ 00\n13 00\n");
            // The masked line keeps the board's other bits: (0xF0 & ~0x0F) | (0x05 & 0x0F) = 0xF5,
            // the value expected in the log.
            board[0x11] = 0xF0;

            // Scripts are named the Windows way: an include is looked for beside the script.
            List<string>[] registers = LoadAsc(dir + "\\main.asc", out bool parseOk);
            Assert.True(parseOk);
            // The log shows that the comment, the blank line and DL write nothing, and that the
            // included script's write comes after the main script's writes.
            new Table(false).processAscCommands(new DevWrapper(), registers);
            Assert.Equal(new[] { "7F 01", "20 0E", "11 F5", "21 3C" }, writes);

            // The first line that is no register stops the script; the lines before it stay.
            registers = LoadAsc(dir + "\\bad.asc", out parseOk);
            Assert.False(parseOk);
            // registers[0] holds addresses and registers[1] values; only the row before ZZ is
            // kept.
            Assert.Equal(new[] { "12" }, registers[0]);

            // So does a script that loads itself, or a row with no value.
            File.WriteAllText(Path.Combine(dir, "self.asc"), "12 34\nLD self.asc\n13 00\n");
            Assert.Equal(new[] { "12" }, LoadAsc(dir + "\\self.asc", out parseOk)[0]);
            Assert.False(parseOk);
            File.WriteAllText(Path.Combine(dir, "short.asc"), "12 34\n13\n");
            // "13" has no value, so only the 12/34 row survives.
            Assert.Equal(new[] { "34" }, LoadAsc(dir + "\\short.asc", out parseOk)[1]);
            Assert.False(parseOk);
        }

        [Fact]
        public void EncryptedExportLoadsBackAsTheTable()
        {
            string dir = WorkbookFolder();
            Assert.Equal(1, new Table(dir).EncryptFileFromExcel()); // ERRNO_ENCRYPT_NO_ERROR
            // The decrypted copy matches the plain export byte for byte, while the encrypted file
            // below must differ from it.
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "dont_copy_me_to_customer.xml")), File.ReadAllBytes(Path.Combine(dir, "decrypt_from_evvivio.xml")));
            Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "dont_copy_me_to_customer.xml")), File.ReadAllBytes(Path.Combine(dir, "evvivio")));

            // With no workbook beside it, the encrypted map is what the table loads.
            string shipped = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(shipped);
            // Only the .en file is copied, so the new folder has no workbook or cache to load
            // from.
            File.Copy(Path.Combine(dir, "evvivio.en"), Path.Combine(shipped, "evvivio.en"));
            Table table = new Table(shipped);
            Assert.Equal(2, table.Root.Elements("Bank").Count());
            Assert.Equal("28", Register(table, "CLK_DIV").Element("Bit").Attribute("Mask").Value);
        }
    }
}
