using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Treeview için yardımcı fonksiyonlar
    /// </summary>
    public static class TreeViewHelper
    {

        /// <summary>
        /// Treeview içinde tüm node lar dolaşılarak liste şeklinde treeviewitem listesi döndürülür.
        /// </summary>
        /// <param name="this">Extend edilen visual yani treeview</param>
        public static List<TreeViewItem> FindTreeViewItems(this Visual @this)
        {
            // A null input yields null rather than an empty list, so callers must check for null.
            if (@this == null)
            {
                return null;
            }

            var treeViewItems = new List<TreeViewItem>();

            // Building the template first creates the visual children. Without it, an element that
            // has not been rendered yet can report zero children and be skipped.
            if (@this is FrameworkElement)
            {
                ((FrameworkElement)@this).ApplyTemplate();
            }

            var noOfChildren = VisualTreeHelper.GetChildrenCount(@this);
            for (var i = 0; i < noOfChildren; i++)
            {
                var currentVisual = VisualTreeHelper.GetChild(@this, i) as Visual;
                if (currentVisual is TreeViewItem)
                {
                    treeViewItems.Add((TreeViewItem)currentVisual);
                }
                // Recursion also covers children of TreeViewItems already added, so each nested
                // item follows its parent in depth-first order.
                var childrenTreeViewItems = currentVisual.FindTreeViewItems();
                foreach (var childTreeViewItem in childrenTreeViewItems)
                {
                    treeViewItems.Add(childTreeViewItem);
                }
            }
            return treeViewItems;
        }

        /// <summary>
        /// Treeview içindeki node un bulunduğu treeview i döndürür. 
        /// </summary>
        /// <param name="item">Treeview node u</param>
        public static TreeView GetTreeView(TreeViewItem item)
        {
            if (item == null)
                return null;

            DependencyObject parent = VisualTreeHelper.GetParent(item);

            // Climbs the visual tree. If the item is not hosted inside a TreeView, the loop
            // reaches the root and null is returned.
            while (parent != null && !(parent is TreeView))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as TreeView;
        }

        /// <summary>
        /// Argumanlarda verilen mouse button ile treeview aracılığı ile seçilen node u döndürür
        /// </summary>
        /// <param name="args">MouseButtonEventArgs türünde mouse button arguman listesi</param>
        public static TreeViewItem GetTreeViewItemUnderMouse(RoutedEventArgs args)
        {
            if (args == null)
                return null;

            if (args.Source is TreeViewItem && !(args.OriginalSource is DependencyObject))
                return (TreeViewItem)args.Source;

            DependencyObject dep = args.OriginalSource as DependencyObject;
            if (dep != null)
            {
                // OriginalSource is the innermost element hit, for example text in a header.
                // Climbing from it yields the nearest enclosing TreeViewItem, so nested items win
                // over their parents.
                while (dep != null && !(dep is TreeViewItem))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep == null)
                    return null;

                return dep as TreeViewItem;
            }

            return null;
        }

        /// <summary>
        /// Argumanlarda verilen mouse move ile değer olarak verilen treeview üzerinden seçilen node u döndürür
        /// </summary>
        /// <param name="tv">Aktif treeview</param>
        /// <param name="args">MouseEventArgs türünden mouse event arguman listesi</param>
        public static TreeViewItem GetTreeViewItemUnderMouse(TreeView tv, MouseEventArgs args)
        {
            TreeViewItem foundTVI = GetTreeViewItemUnderMouse(args);

            if (foundTVI == null)
                return null;

            // A null tv skips this check. Otherwise, items that belong to another tree are
            // rejected.
            if (tv != null && !tv.IsAncestorOf(foundTVI))
                return null;

            return foundTVI;

        }

        /// <summary>
        /// Argumanlarda verilen callback objesi ile treeview node ları arasında bütün node lar üzerinden geçiş yapılır ve child elemanı 
        /// içeren her node için callback çağrılır
        /// </summary>
        /// <param name="treeView">Aktif treeview</param>
        /// <param name="f">onContainersGenerated delege tipindeki node object i</param>
        public static void TraverseTree(TreeView treeView, OnContainersGenerated f)
        {
            TraverseNodes(treeView, f);
        }

        /// <summary>
        /// Argumanlarda verilen containerlar üzerinden tree yapısındaki bütün node lar dolaşılarak child elemanı olan her node için callback çağrılır.
        /// </summary>
        /// <param name="parentContainer">Aktif treeview node u</param>
        /// <param name="f">onContainersGenerated delege tipindeki callback</param>
        private static void TraverseNodes(ItemsControl parentContainer, OnContainersGenerated f)
        {
            if (parentContainer == null)
                return;

            // Until the generator has produced containers, ContainerFromItem returns null for
            // every item. The walk is therefore deferred until StatusChanged reports
            // ContainersGenerated.
            if (parentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Declared as null first so the lambda can refer to its own handler variable.
                EventHandler eh = null;
                eh = (a, b) =>
                {
                    // StatusChanged is raised for other states as well, and only the generated
                    // state resumes the walk.
                    if (parentContainer.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        parentContainer.ItemContainerGenerator.StatusChanged -= eh;
                        TraverseNodes(parentContainer, f);
                    }
                };
                parentContainer.ItemContainerGenerator.StatusChanged -= eh;
                parentContainer.ItemContainerGenerator.StatusChanged += eh;
                // Nothing is visited now. The callback runs later, when the handler resumes the
                // walk.
                return;
            }
            
            // go in the tree using parent ItemsContainer, item by item
            foreach (var parent in parentContainer.Items)
            {
                // Get child of current item
                TreeViewItem childContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(parent) as TreeViewItem;
                //Is there any?
                if (childContainer != null && childContainer.Items.Count > 0)
                {
                    // The callback is called only for nodes that have at least one item, before
                    // their children are visited. Leaves and the TreeView itself are never passed
                    // to f.
                    if (f != null)
                        f(childContainer);
                    // continue traversin
                    TraverseNodes(childContainer, f);
                }

            }
        }

        /// <summary>
        /// Treeview üzerinde herşeyi bir bütün olarak kolapse eder.
        /// </summary>
        /// <param name="treeView">Aktif treeview</param>
        public static void CollapseAll(TreeView treeView)
        {
            CollapseSubContainers(treeView, false);
        }

        /// <summary>
        /// Treeview üzerinde herşeyi bir bütün olarak açar.
        /// </summary>
        /// <param name="treeView">Aktif treeview</param>
        public static void ExpandAll(TreeView treeView)
        {
            CollapseSubContainers(treeView, true);
        }
        
        /// <summary>
        /// Argumanlarda verilen itemscontrol tipi objenin altındaki itemlar üzerinde dolaşılarak, child elemanı varsa isExpanded özelliğine argüman olarak verilen true değeri verilerek bu
        /// değer item containerlar üzerinde tatbik edilir. -False- olması durumunda clapse olur.
        /// </summary>
        /// <param name="parentContainer">ItemsConrol türünde, üzerinde item containerlar gezdirilen parent item</param>
        /// <param name="isExpanded">ItemsControl üzerindeki item ların isExpanded özellik değeri</param>
        private static void CollapseSubContainers(ItemsControl parentContainer, bool isExpanded)
        {
            if (parentContainer == null)
                return;

            // The same deferral as in TraverseNodes applies, because containers must exist before
            // IsExpanded can be set.
            if (parentContainer.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                EventHandler eh = null;
                eh = (a, b) =>
                {
                    if (parentContainer.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        parentContainer.ItemContainerGenerator.StatusChanged -= eh;
                        CollapseSubContainers(parentContainer, isExpanded);
                    }
                };
                parentContainer.ItemContainerGenerator.StatusChanged -= eh;
                parentContainer.ItemContainerGenerator.StatusChanged += eh;
                return;
            }

            // go in the tree using parent ItemsContainer, item by item
            foreach (var parent in parentContainer.Items)
            {
                // Get child of current item
                TreeViewItem childContainer = parentContainer.ItemContainerGenerator.ContainerFromItem(parent) as TreeViewItem;
                //Is there any?
                if (childContainer != null && childContainer.Items.Count > 0)
                {
                    // Items without children are left unchanged, since expanding them would have
                    // no visible effect.
                    childContainer.IsExpanded = isExpanded;
                    CollapseSubContainers(childContainer, isExpanded);
                }

            }
        }
    }
}
