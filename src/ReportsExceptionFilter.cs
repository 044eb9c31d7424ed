/*
 * Turns any exception thrown by a controller action into an error body built by ErrorHelper, with
 * the HTTP status ErrorHelper derives from that exception. Assigning Result marks the exception
 * handled.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Telerik.Reporting.Services.Engine;

namespace Telerik.Reporting.Services.AspNetCore
{
    public class ReportsExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(ExceptionContext context)
        {
            var e = context.Exception;
            if (e != null)
            {
                var errorInfo = ErrorHelper.GetErrorInfo(e);

                context.Result = new ObjectResult(ErrorHelper.CreateHttpError(errorInfo.Message, e));

                context.HttpContext.Response.StatusCode = (int)errorInfo.StatusCode;
            }
        }
    }
}
