/*
 * Plain data holders for a search feature. SolverenSearchItem describes one entry with its names,
 * icon, click command, group, priority, nested children and display flags.
 * SolverenSearchMenuItemInformationTag carries similar flags together with an original tag object
 * and a Windows Forms drop-down item collection. Neither has behavior beyond its constructor.
 */
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;

namespace DentalConfig
{
    public class SolverenSearchItem
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string InternalIdentifierOfFunction { get; set; }
        public System.Drawing.Image DisplayIcon { get; set; }
        public System.Windows.Input.ICommand ClickCommand { get; set; }
        public string GroupName { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Starts as an empty list so callers can add children without a null check. The
        /// constructor leaves it untouched.
        /// </summary>
        public List<SolverenSearchItem> Children { get; set; } = new List<SolverenSearchItem>();
        public bool IsIconGenerated{ get; set; }
        public bool IsVisibleInSearch{ get; set; } = true;
        public bool IsCurrentItem { get; set; } = false;

        /// <summary>
        /// Sets every property except Children from its arguments. The optional group name defaults
        /// to an empty string and the function identifier defaults to null.
        /// </summary>
        public SolverenSearchItem(string name, string displayName, System.Drawing.Image icon, System.Windows.Input.ICommand clickCommand, string groupName = "", int priroity = 0, bool isIconGenerated = false, bool isVisibleInSearch = true, bool isCurrentItem = false, string internalIdentifierOfFunction = null)
        {
            Name = name;
            DisplayName = displayName;
            DisplayIcon = icon;
            ClickCommand = clickCommand;
            GroupName = groupName;
            Priority= priroity;
            IsIconGenerated = isIconGenerated;
            IsVisibleInSearch = isVisibleInSearch;
            IsCurrentItem = isCurrentItem;
            InternalIdentifierOfFunction = internalIdentifierOfFunction;
        }
    }

    public class SolverenSearchMenuItemInformationTag
    {
        public bool IsIconGenerated { get; set; }
        public bool IsCurrentItem { get; set; }
        public string Name { get; set; }
        public object OriginalTag { get; set; }
        public System.Windows.Forms.ToolStripItemCollection DropDownItems { get; set; }
        public bool IsInsideHiddenObjectsMenu { get; set; }
        public string InternalIdentifierOfFunction { get; set; }

        /// <summary>
        /// DropDownItems, IsInsideHiddenObjectsMenu and InternalIdentifierOfFunction are not set
        /// here. They stay null or false until assigned.
        /// </summary>
        public SolverenSearchMenuItemInformationTag(bool isIconGenerated, string name, object originalTag = null, bool isCurrentItem = false)
        {
            IsIconGenerated = isIconGenerated;
            Name = name;
            OriginalTag = originalTag;
            IsCurrentItem = isCurrentItem;
        }
    }
}
