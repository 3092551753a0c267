/*
 * Edits eight 8-bit parameters kept in registers 0x23 to 0x2A of bank 0, with text box i mapped to
 * slot paramArrayIndexList[i] in both directions. Writing sends 0xd4 to register 0x20 after the
 * eight values, and reading sends 0xd5 to 0x20 before them. Each register sequence runs between
 * ShareGetLock and ShareReleaseLock.
 */
using System.Windows;
using System.Windows.Controls;
using Verification.ViewModels;

namespace Verification.View
{
    /// <summary>
    /// SkelectonPlusFwParamWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SkelectonPlusFwParamWindow : Window
    {
        private readonly PageViewModels pageShare;
        private readonly TextBox[] textBoxes;

        public SkelectonPlusFwParamWindow(PageViewModels pageShare)
        {
            this.pageShare = pageShare;
            InitializeComponent();

            //Param1~8のTextBoxが格納された配列
            textBoxes = new TextBox[] {
                TextBox0,
                TextBox1,
                TextBox2,
                TextBox3,
                TextBox4,
                TextBox5,
                TextBox6,
                TextBox7
            };

            foreach (var textBox in textBoxes)
            {
                // The boxes start at 0, not at the register contents, until the read button loads
                // values from the registers.
                textBox.Text = "0";
            }
        }

        /// <summary>
        /// 「上記のパラメータを書き込み」ボタン押下時
        /// </summary>
        private void OnUpdateBtnClick(object sender, RoutedEventArgs e)
        {
            byte[] paramArray = new byte[8];

            //SkelectonPlusFirmwareにおけるメモリへのパラメータ割り当て順にするための配列
            int[] paramArrayIndexList = new int[] {
                0,
                4,
                1,
                5,
                2,
                6,
                3,
                7
            };

            for (int i = 0; i < paramArray.Length; i++)
            {
                // TryParse accepts only whole numbers from 0 to 255. Any failure shows the 1-based
                // parameter number and returns before the lock is taken, so nothing is written.
                if (byte.TryParse(textBoxes[i].Text, out var param))
                {
                    // Example: TextBox1 (Param2) goes to slot 4 and is written to register 0x23 +
                    // 4 = 0x27, while TextBox2 goes to slot 1 and register 0x24.
                    int paramArrayIndex = paramArrayIndexList[i];
                    paramArray[paramArrayIndex] = param;
                }
                else
                {
                    MessageBox.Show($"Param{i + 1} is not an integer");
                    return;
                }
            }

            pageShare.ShareGetLock();
            pageShare.ShareRegisterBankSwitch(0);
            for (int i = 0; i < paramArray.Length; i++)
            {
                pageShare.ShareRegisterWrite((byte)(0x23 + i), paramArray[i]);
            }
            //Update parameter
            pageShare.ShareRegisterWrite(0x20, 0xd4);
            pageShare.ShareReleaseLock();
        }

        /// <summary>
        /// 「レジスタからパラメータを現在の値を取得」ボタン押下時
        /// </summary>
        private void OnReadBtnClick(object sender, RoutedEventArgs e)
        {
            byte[] paramArray = new byte[8];

            //SkelectonPlusFirmwareにおけるメモリへのパラメータ割り当て順にするための配列
            int[] paramArrayIndexList = new int[] {
                0,
                4,
                1,
                5,
                2,
                6,
                3,
                7
            };

            pageShare.ShareGetLock();
            pageShare.ShareRegisterBankSwitch(0);
            // Unlike writing, the command to 0x20 here comes before the eight register accesses.
            pageShare.ShareRegisterWrite(0x20, 0xd5);
            for (int i = 0; i < paramArray.Length; i++)
            {
                paramArray[i] = (byte)pageShare.ShareRegisterRead((byte)(0x23 + i));
            }
            pageShare.ShareReleaseLock();

            for (int i = 0; i < paramArray.Length; i++)
            {
                // This is the same mapping as writing, used in reverse. TextBox1 shows slot 4, the
                // value read from 0x27, so a read followed by a write keeps each value in its own
                // register.
                int paramArrayIndex = paramArrayIndexList[i];
                textBoxes[i].Text = paramArray[paramArrayIndex].ToString();
            }
        }
    }
}
