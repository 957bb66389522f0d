/*
 * Exception delegates: one lets handlers add metadata to a NameValueCollection, and the other
 * passes an Action by ref.
 */
using System.Collections.Specialized;
using System;

namespace DentalConfig {
    public delegate void OnHandleExceptionGatherAdditionalMetaDataHandler(string errorText, Exception exc, bool? wasHandled, bool? forceOnlineSubmitBecauseItsAnOnlineServiceOrCloudException,NameValueCollection nv);
    /// <summary>
    /// Because the Action is passed by ref, each handler in a multicast call sees and may replace
    /// what the previous one left.
    /// </summary>
    public delegate void OnHandleExceptionEventHandler(Exception exc, bool wasHandled, bool forceOnlineSubmitBecauseItsAnOnlineServiceOrCloudException, string exceptionString, HandleExceptionEventArgs args, ref Action out_do_thisCustomSaveActionASAP);
}
