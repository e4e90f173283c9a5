// Stand-in for CommonLib.Windows of the maker's shared library CommonLib, which cannot be had.
using System.Windows.Forms;

namespace CommonLib.Windows
{
    public static class CustomWindows
    {
        public static void EnableColumnSort(DataGridView dataGridView, bool enable)
        {
            foreach (DataGridViewColumn column in dataGridView.Columns)
                column.SortMode = enable ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable;
        }

        public static void AutoColumnSize(DataGridView dataGridView)
        {
            dataGridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }
    }
}
