/*
 * Registers and unregisters controls; Notify reports either transition through a flag.
 */
namespace DentalConfig
{
    public interface IControlRegistrationHelper
    {
        void Register(object control);
        void Unregister(object control);
        void Notify(object control, bool registeredEleseUnregistered);
    }
}
