/*
 * Empty view model holding only a default constructor.
 */
using RegTable;

namespace RegTable.ViewModel
{
    class MainWindowViewModel
    {
        public MainWindowViewModel()
        {
        }
    }
}
