using System.ComponentModel;
using System.Windows;

namespace DentalGUIHelper
{
    /// <summary>
    /// Extension of the WPF Style class that allows for a dynamic BasedOn value.
    /// </summary>
    public class DynamicStyle : Style
    {
        #region Private Data Members
        private string _dynamicBasedOnKey;

        #endregion Private Data Members
        #region Constructors
        #endregion Constructors
        #region Dynamic Based On Functionality

        /// <summary>
        /// Dynamically bind a Style resource instead of utilizing the static BasedOn Style property.
        /// </summary>
        [DefaultValue(null)]
        public string DynamicBasedOnKey
        {
            get
            {
                VerifyAccess();

                return _dynamicBasedOnKey;
            }
            set
            {
                VerifyAccess();

                _dynamicBasedOnKey = value;

                // The lookup happens once, when the key is set; changing the resource later does
                // not update BasedOn, and a sealed style keeps its old BasedOn while still storing
                // the new key.
                if (!IsSealed && Application.Current is not null)
                {
                    // Falls back to the application's implicit style for TargetType when the key
                    // finds no Style; both misses leave BasedOn null.
                    BasedOn = (
                                    Application.Current.TryFindResource(_dynamicBasedOnKey) as Style ?? Application.Current.TryFindResource(TargetType) as Style
                              );
                }
            }
        }
        #endregion Dynamic Based On Functionality
    }
}
