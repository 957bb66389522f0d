/*
 * Control registration: register, unregister, and notify with a bool for which one happened; a
 * second contract returns a control's observers.
 */
using System.Collections.Generic;
using System.Windows;

namespace DentalConfig {
    public interface IControlRegistrationHelper {
        void Register(object control);
        void Unregister(object control);
        void Notify(object control, bool registeredEleseUnregistered);
    }


    public interface IControlRegistrationHelperObservers {
        List<IUserControlRegistrationObserver> GetObservers(object control);
    }
}
