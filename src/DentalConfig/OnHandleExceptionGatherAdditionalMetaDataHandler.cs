using System;
using System.Collections.Specialized;

namespace DentalConfig
{
  /// <summary>
  /// Hook this event to provide custom data like 'wasAddinLoaded' to error reporting.
  /// </summary>
  public delegate void OnHandleExceptionGatherAdditionalMetaDataHandler (String errorText, Exception exc, Boolean? wasHandled, NameValueCollection nv);
}
