using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DentalConfig
{
    /// <summary>
    /// Use as itemsource, to fix Sorted Group Names ordering for WPF GUI problems 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableCollectionWithOrderedGroups<T> : ObservableCollection<T>, ICollectionViewFactory
    {
        /// <summary>
        /// WPF calls this to build the default view, so bindings get the group-ordering view.
        /// </summary>
        public System.ComponentModel.ICollectionView CreateView()
        {
            return new GroupListCollectionView(this);
        }
    }
}
