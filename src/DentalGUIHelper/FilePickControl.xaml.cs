/*
 * IFile describes a selectable file entry: a read-only name and a checked state that can be set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DentalConfig.Utils;

namespace DentalGUIHelper
{
    public interface IFile
    {
        string Name { get; }
        Boolean IsChecked { get; set; }
    }
}
