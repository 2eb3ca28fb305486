/*
 * Awaits an asynchronous call and, if it throws a WebException, passes it to the given
 * IExceptionHelper and returns default(T): false for a bool result, null for a reference type.
 * Other exceptions still propagate, and a null helper means the WebException is swallowed
 * unreported.
 */
using AlertsModule.DataObjects;
using AlertsModule.Factories;
using ElteVex.RequestHandler;
using Sitana.Framework;
using Sitana.Framework.Diagnostics;
using System;
using System.Net;
using System.Threading.Tasks;

namespace AlertsModule.Helpers
{
    public static class HandleExceptionHelper
    {
        public static async Task<T> WebExceptionIfOccurs<T>(Func<Task<T>> TaskFunc, IExceptionHelper ExceptionHelper)
        {
            try
            {
                return await TaskFunc();
            }
            catch (WebException exe)
            {
                ExceptionHelper?.ProcessWebException(exe);
            }
            return default(T);
        }
    }
}
