/*
 * Signature used to report exceptions raised while dispatching callback events.
 */
using System;

namespace AsteriskService.Services.Contracts.Callback
{
    public delegate void ExceptionHandler(Exception ex);
}
