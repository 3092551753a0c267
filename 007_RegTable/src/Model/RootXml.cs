/*
 * Maps one row of a bank worksheet to strings by column header through LinqToExcel attributes. The
 * pairs Address and address, RW and R/W, and Default and in HEX are alternative headers. The
 * LinqXml generators fold the lowercase, slash and hex forms into Address, RW and Default before
 * writing XML.
 */
using LinqToExcel;
using LinqToExcel.Attributes;
using LinqToExcel.Domain;
using LinqToExcel.Query;

namespace RegTable.Model
{
    class RootXml
    {
        [ExcelColumnAttribute("Address")]
        public string Address { get; set; }

        [ExcelColumnAttribute("address")]
        public string AddressL { get; set; }

        [ExcelColumnAttribute("Name")]
        public string Name { get; set; }

        [ExcelColumnAttribute("Bit")]
        public string Bit { get; set; }

        [ExcelColumnAttribute("RW")]
        public string RW { get; set; }

        [ExcelColumnAttribute("R/W")]
        public string RW_S { get; set; }

        [ExcelColumnAttribute("Default")]
        public string Default { get; set; }

        [ExcelColumnAttribute("in HEX")]
        public string DefaultHex { get; set; }

        [ExcelColumnAttribute("Description")]
        public string Description { get; set; }

        [ExcelColumnAttribute("Note")]
        public string Note { get; set; }

        [ExcelColumnAttribute("Mark")]
        public string Mark { get; set; }
    }
}
