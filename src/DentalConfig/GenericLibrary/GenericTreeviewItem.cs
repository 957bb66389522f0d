using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Defines a treeview entry which can be used in the control
    /// </summary>
    [Serializable]
    public abstract class GenericTreeviewItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Defines if the item should be expanded (appear opened)
        /// </summary>
        private bool _IsExpanded = true;

        /// <summary>
        /// Defines if the item is selected as current item
        /// </summary>
        private bool _IsSelected;

        /// <summary>
        /// Contains the level for the item
        /// Most items will just use the default value 0,
        /// the only exception is ComponentSetEntry which determines the level from the
        /// indirect item it is coupled to
        /// </summary>
        protected int _Level;

        /// <summary>
        /// Each GenericTreeviewItem must have display information.
        /// This method is implemented in the derived classes
        /// </summary>
        public abstract string DisplayInformation { get; }

        /// <summary>
        /// Notify, that the selection has changed
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // Notification is raised on every set, even when the value does not change, so
                // bound controls are told each time.
                _IsSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Notify, that the expansion property has changed
        /// </summary>
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                // The backing field starts as true, so new items appear opened until they are
                // collapsed.
                _IsExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Gets the seval/level property
        /// </summary>
        public int Level
        {
            get { return _Level; }
        }

        /// <summary>
        /// Notify user about changed properties
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify user about changed properties
        /// </summary>
        /// <param name="pname">Property name, by default set by CallerMemberName attribute as soon as it is set</param>
        protected void RaisePropertyChanged([CallerMemberName] string pname = null)
        {
            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(pname));
            }
        }

        /// <summary>
        /// Raise update on display information property,
        /// required if the property has changed and the GUI should see it
        /// </summary>
        public void RaiseDisplayInformationUpdate()
        {
            // DisplayInformation has no setter. Derived classes call this after the data it is
            // built from changes, or the tree keeps showing the old text.
            RaisePropertyChanged(nameof(DisplayInformation));
        }

        /// <summary>
        /// The children of the library entries
        /// </summary>
        /// <returns>Children entries as ObservableCollection to provide binding support</returns>
        public abstract ObservableCollection<GenericTreeviewItem> GetChildren();
    }

}
