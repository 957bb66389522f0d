/*
 * Declares two callbacks: one reports the new count of selected file filters, the other the
 * SortableGridViewColumn that was sorted.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalConfig.UtilsMapping;
using DentalConfig.Utils;

namespace DentalGUIHelper
{
    public delegate void SelectedFileFilterCountChangedHandler(int newCount);
    public delegate void ColumnSortedHandler(SortableGridViewColumn col);

}
