/*
 * Generic HTTP verbs that return a TResult. Each takes an optional token that defaults to an empty
 * string.
 */
using System;
using System.Threading.Tasks;

namespace ralnelia.Services.Request
{
    public interface IRequestService
    {
        Task<TResult> GetAsync<TResult>(string uri, string token = "");
        /// <summary>
        /// The single-type overloads send and receive the same type. The two-type forms let the
        /// request body differ from the response.
        /// </summary>
        Task<TResult> PostAsync<TResult>(string uri, TResult data, string token = "");
        Task<TResult> PostAsync<TRequest, TResult>(string uri, TRequest data, string token = "");
        Task<TResult> PutAsync<TResult>(string uri, TResult data, string token = "");
        Task<TResult> PutAsync<TRequest, TResult>(string uri, TRequest data, string token = "");
        Task<TResult> DeleteAsync<TResult>(string uri, string token = "");
        /// <summary>
        /// Only this Post overload and PostMediaAsync accept a timeout. PostMediaAsync sends raw
        /// bytes with a file name and user id instead of a typed body.
        /// </summary>
        Task<TResult> PostAsync<TRequest, TResult>(string uri, TRequest data, TimeSpan timeOut, string token = "");
        Task<TResult> PostMediaAsync<TResult>(string uri, byte[] byteData, string fileName, string userId, TimeSpan timeOut,  string token = "");
    }
}
