/*
 * Observer that is told when a control is registered or unregistered, listing the types it
 * watches.
 */
using System;
using System.Collections.Generic;

namespace DentalConfig {
    public interface IUserControlRegistrationObserver {
        void Update(object control, bool regisetredElseUnregistered);
        List<Type> ObservableTypes { get; }
    }
}
