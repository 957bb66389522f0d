/*
 * Observer notified of control registration changes, listing the control types it watches.
 */
using System.Collections.Generic;

namespace DentalConfig
{
    public interface IUserControlRegistrationObserver
    {
        void Update(object control, bool regisetredElseUnregistered);
        List<System.Type> ObservableTypes { get; }
    }
}
