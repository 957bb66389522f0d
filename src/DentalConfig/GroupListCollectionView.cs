using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace DentalConfig
{
    /// <summary>
    /// Use as itemsource, to fix Sorted Group Names ordering for WPF GUI problems 
    /// </summary>
    public class GroupListCollectionView : ListCollectionView
    {
        public GroupListCollectionView (System.Collections.IList list) : base(list)
        {

        }

        /// <summary>
        /// Each read builds a new copy sorted descending by group name, which does not follow later
        /// group changes. Names are compared as objects, so they must be mutually comparable, or
        /// sorting throws.
        /// </summary>
        public override ReadOnlyObservableCollection<object>? Groups
        {
            // The Groups property is read-only, so the collection can’t be replaced with an ordered one;
            // an ordered copy is returned instead.
            get
            {
                var x = (ReadOnlyObservableCollection<object>?)base.Groups;
                if (x != null)
                {
                    return new ReadOnlyObservableCollection<object>(
                        new ObservableCollection<object>(
                            x.Cast<CollectionViewGroup>().OrderByDescending(o => o.Name)
                            ));
                }
                return base.Groups;
            }
        }
    }
}
