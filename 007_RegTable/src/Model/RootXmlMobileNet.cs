/*
 * Maps one row of the single-sheet register list to strings by column header. RegisterPureName is
 * replaced by the part of RegisterName before any bracket, and RegisterPureBit by the bracketed
 * range when one is present. Every property is then copied into a Register element of the same
 * name.
 */
using LinqToExcel;
using LinqToExcel.Attributes;
using LinqToExcel.Domain;
using LinqToExcel.Query;

namespace RegTable.Model
{
    class RootXmlMobileNet
    {
        [ExcelColumnAttribute("RegisterName")]
        public string RegisterName { get; set; }

        [ExcelColumnAttribute("RegisterPureName")]
        public string RegisterPureName { get; set; }

        [ExcelColumnAttribute("RegisterPureBit")]
        public string RegisterPureBit { get; set; }

        [ExcelColumnAttribute("FileLogName")]
        public string FileLogName { get; set; }

        [ExcelColumnAttribute("Location")]
        public string Location { get; set; }

        [ExcelColumnAttribute("Value")]
        public string Value { get; set; }

        [ExcelColumnAttribute("RegisterBank")]
        public string RegisterBank { get; set; }

        [ExcelColumnAttribute("Address")]
        public string Address { get; set; }

        [ExcelColumnAttribute("Remark")]
        public string Remark { get; set; }
    }
}
