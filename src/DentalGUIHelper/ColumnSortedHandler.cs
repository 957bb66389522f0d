/*
 * Notification carrying the sortable grid column that was just sorted.
 */
namespace DentalGUIHelper;
public delegate void ColumnSortedHandler(SortableGridViewColumn col);
