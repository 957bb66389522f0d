/*
 * Error reporting: session events, exception overloads that take suppression or handled state with
 * extra text, and metadata lookup.
 */
using System;

namespace DentalConfig {
    public interface IErrorReportingService {
        void AddSessionEvent(string eventDescription);
        void HandleException(Exception exception);
        void HandleException(Exception exception, bool suppressExceptionWindow);
        void HandleException(Exception exception, bool wasHandled, string additionalInformation);
        string GetMetaData(string key);
    }
}
