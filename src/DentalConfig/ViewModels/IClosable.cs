/*
 * Contract for objects that can be closed on request. Close returns a bool.
 */
using DentalConfig.TypeExtensions;
using System.Windows;

namespace DentalConfig.ViewModels
{
    public interface IClosable
    {
        bool Close();
    }

}
