using CommonTool.Tool;
using System.Linq;
using System.Windows.Input;

namespace CommonTool.ViewModel
{
    /// <summary>
    /// View model of register control, which allows user to read/write register simply
    /// </summary>
    public class RegisterControlVM : ViewModelBase
    {
        /// <summary>
        /// Command to issue by "Read Register" button
        /// </summary>
        public ICommand ReadRegisterCommand { get; private set; }

        /// <summary>
        /// Command to issue by "Write Register" button
        /// </summary>
        public ICommand WriteRegisterCommand { get; private set; }

        /// <summary>
        /// Banks from default RegisterTool
        /// </summary>
        public BankBinding[] Banks
        {
            get => banks;
            set => SetProperty(ref banks, value);
        }
        private BankBinding[] banks;

        /// <summary>
        /// Selected bank value will be send to default RegisterTool
        /// </summary>
        public int SelectedBank
        {
            get => selectedBank;
            set => SetProperty(ref selectedBank, value);
        }
        private int selectedBank;

        /// <summary>
        /// User-defined address of register to read/write
        /// </summary>
        public byte Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }
        private byte address;

        /// <summary>
        /// Value read from register or user-defined value to write to register
        /// </summary>
        public byte Value
        {
            get => value;
            set => SetProperty(ref this.value, value);
        }
        private byte value;

        public RegisterControlVM(RegisterTool tool)
        {
            ReadRegisterCommand = new RelayCommand(() =>
            {
                // The bank is switched before every access, so the access always goes to the bank
                // selected at click time.
                tool.SwitchBank(SelectedBank);
                Value = tool.ReadRegister(Address);
            });

            WriteRegisterCommand = new RelayCommand(() =>
            {
                tool.SwitchBank(SelectedBank);
                tool.WriteRegister(Address, Value);
            });

            // The bank list is built once from NumberOfBank at construction; a later change in the
            // tool's bank count is not reflected.
            Banks = new BankBinding[tool.NumberOfBank];

            for (int i = 0; i < tool.NumberOfBank; i++)
            {
                // Bank numbers run from 0 to NumberOfBank minus one, e.g. 4 banks give Bank 0 to
                // Bank 3.
                Banks[i] = new BankBinding(i);
            }
        }
    }

    /// <summary>
    /// Data structure of bank for UI binding
    /// </summary>
    public class BankBinding
    {
        /// <summary>
        /// Name to show in UI
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Actual number value
        /// </summary>
        public int Number { get; private set; }


        /// <summary>
        /// Default constructor of BankBinding
        /// </summary>
        /// <param name="num"></param>
        public BankBinding(int num)
        {
            // The display name is derived from the number, e.g. 2 gives "Bank 2".
            Name = string.Format("Bank {0}", num);
            Number = num;
        }
    }
}
