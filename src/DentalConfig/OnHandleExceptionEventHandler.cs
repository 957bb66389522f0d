/*
 * Exception handling callback that must assign an out action, which may be null.
 */
using System;

namespace DentalConfig
{
  public delegate void OnHandleExceptionEventHandler (Exception exc, bool wasHandled, string exceptionString, out Action out_do_thisCustomSaveActionASAP);
}
