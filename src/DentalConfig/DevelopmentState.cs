using System;
using System.Collections.Generic;

namespace DentalConfig
{
    public enum DevelopmentState{
        /// <summary>
        /// Unknown is -1, so default(DevelopmentState) is Release, not Unknown.
        /// </summary>
        Unknown=-1,
        Release=0,
        Prototype=1,
        TestVersion=2,
        AlphaVersion=3,
        BetaVersion=4,
        ReleaseCandidate=5
    }

    /// <summary>
    /// Can report that an excetpion, which is about to be reported by the error reporting service can also gather additional exceptions
    /// </summary>
    public interface ErrorReportingFetchAdditonalExceptionsHelper{
        /// <summary>
        /// maxExceptionsToFetch caps how many exceptions come back.
        /// </summary>
        List<Exception> ErrorReportingFetchAdditonalExceptions(int maxExceptionsToFetch);
    }
}
