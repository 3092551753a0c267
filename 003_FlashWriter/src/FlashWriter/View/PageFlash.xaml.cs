/*
 * Code-behind for a page that lists 8192 flash page numbers and keeps the view model's selectList
 * in step with the list's selection. The constructor creates or reuses the view model, then fills
 * the list with the selection handler detached, so restoring earlier selections cannot overwrite
 * selectList partway through. Once the handler is reattached, every selection change rebuilds
 * selectList as a sorted list of page numbers.
 */
using Common.ErrorFlag;
using FlashWriter.ViewModels;
using CyleRa.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FlashWriter.View
{
    /// <summary>
    /// PageFlash.xaml 的互動邏輯
    /// </summary>
    public partial class PageFlash : Page
    {
        PageFlashViewModel pageFlashViewModel = null;
        public PageFlash(uint hwid,int i2cSpiIn, uint slaveIdIn, int speedIn, string vid, string pid, ref PageFlashViewModel pageVm)
        {
            InitializeComponent();

            // pageVm is ref, so a view model created here is written back to the caller. A later
            // page then reinitializes that same instance instead of starting fresh.
            if (pageVm == null)
            {   //first time pageVm is null
                pageFlashViewModel = new PageFlashViewModel(hwid, i2cSpiIn, slaveIdIn, speedIn, vid, pid);
                pageVm = pageFlashViewModel;
            }
            else
            {
                pageFlashViewModel = pageVm;

                pageFlashViewModel.ViewModelReinit(hwid, i2cSpiIn, slaveIdIn, speedIn, vid, pid);
            }
            DataContext = pageFlashViewModel;

            listbox_flash_page.SelectionChanged -= Listbox_flash_page_SelectionChanged;

            int flashaddr = 0;
            // 0x2000 gives 8192 entries, 0–8191. Each entry is checked against every selectList
            // entry, so 10 selected pages cost 81,920 comparisons.
            for (int j = 0; j < 0x2000; j++)
            {
                ListBoxItem listBoxItem = new ListBoxItem();
                listBoxItem.Content = j.ToString();
                for(flashaddr= 0;flashaddr < pageFlashViewModel.selectList.Count ; flashaddr++)
                {
                    if (j == pageFlashViewModel.selectList[flashaddr])
                        listBoxItem.IsSelected = true;
                }

                listbox_flash_page.Items.Add(listBoxItem);
            }
           
            listbox_flash_page.SelectionChanged += Listbox_flash_page_SelectionChanged;
        }

        public void AbortPageFlash()
        {
            pageFlashViewModel.Abort();
        }
/// <summary>
/// Assumes PageItems is indexed by pageNum, so page 5 must sit at PageItems[5]. Clearing every flag
/// first leaves only that item selected.
/// </summary>
private void Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
{
    ListBox box = sender as ListBox;

    if (e.AddedItems.Count == 1)
    {
                int page = ((PageFlashViewModel.PageItem)e.AddedItems[0]).pageNum;
                for (int j = 0; j < pageFlashViewModel.PageItems.Count; j++)
                {
                    pageFlashViewModel.PageItems[j].IsSelected = false;
                }

                pageFlashViewModel.PageItems[page].IsSelected = true;
            }
}

private void Textbox_flash_message_TextChanged(object sender, TextChangedEventArgs e)
{
    TextBox box = sender as TextBox;
    box.ScrollToEnd();
}


/// <summary>
/// Fills the list only when it is empty. After the constructor it already holds 8192 items, so this
/// returns at once.
/// </summary>
private void listbox_flash_page_Loaded(object sender, RoutedEventArgs e)
{
    if (listbox_flash_page.Items.Count > 0)
        return;

    for (int j = 0; j < 0x2000; j++)
    {
        ListBoxItem listBoxItem = new ListBoxItem();
        listBoxItem.Content = j.ToString();
        listbox_flash_page.Items.Add(listBoxItem);
    }
}

        private void Listbox_flash_page_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<int> newList = new List<int>();

            ListBox box = sender as ListBox;

            foreach(var item in box.SelectedItems)
            {
                ListBoxItem itemt = item as ListBoxItem;

                // Content holds the decimal string set in the constructor; the largest, 8191, fits
                // in Int16.
                newList.Add(Convert.ToInt16(itemt.Content));
            }

            newList.Sort();

            pageFlashViewModel.selectList = newList;
        }
    }
}
