/*
 * Receives application errors as message, request id and date strings.
 */
using System;

namespace syrinex.util.common
{
public interface IApplicationErrorHandler
{
    void OnApplicationError(String message, String requestId, String date);
}
}
