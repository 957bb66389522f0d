/*
 * Returns the registration observers that apply to a given control.
 */
using System.Collections.Generic;

namespace DentalConfig
{
    public interface IControlRegistrationHelperObservers
    {
        List<IUserControlRegistrationObserver> GetObservers(object control);
    }
}
