using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using System.Collections.ObjectModel;


namespace DentalConfig
{
	/// <summary>
	/// Collection whose default view comes from this factory, so bound controls receive the
	/// group-reordering view.
	/// </summary>
	public class ObservableCollectionWithOrderedGroups<T> : ObservableCollection<T>, ICollectionViewFactory
	{
		public ICollectionView CreateView()
		{
			return new GroupListCollectionView(this);
		}
	}

	public class GroupListCollectionView : ListCollectionView
	{
		public GroupListCollectionView(IList list) : base(list) { }

		/// <summary>
		/// Groups are re-sorted on every read by name in descending order; each read builds a new
		/// snapshot that does not follow later changes.
		/// </summary>
		public override System.Collections.ObjectModel.ReadOnlyObservableCollection<object> Groups =>
		  base.Groups == null ? null :
		  new ReadOnlyObservableCollection<object>(
			new ObservableCollection<object>(
			  from cvg in (ReadOnlyObservableCollection<object>)base.Groups
			  orderby ((CollectionViewGroup)cvg).Name descending
			  select cvg));
	}

}
