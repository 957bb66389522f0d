/*
 * Error handling levels; the members after Default count up from 0, giving 1 to 3.
 */
namespace DentalConfig {
    public enum ErrorReportingHandling {
        Default=0,
        SessionEventOnly,
        HiddenException,
        VisibleException
    }
}
