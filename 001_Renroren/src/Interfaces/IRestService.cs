using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renroren.Interfaces
{
    /// <summary>
    /// Sends the services' calls to the REST API and turns the JSON answer into the response type.
    /// An error status with a JSON body is turned into the response type as well, so that error fields
    /// (e.g. LoginResponse.ErrorDescription) reach the caller; an error the response type cannot carry
    /// is thrown as an HttpRequestException with the server's message.
    /// </summary>
    public interface IRestService
    {
        /// <summary>
        /// GET url with the parameters on the query string.
        /// </summary>
        Task<TResponse> GetAsync<TResponse>(string url, IDictionary<string, object> parameters, IDictionary<string, string> headers);

        /// <summary>
        /// POST the request as a JSON body.
        /// </summary>
        Task<TResponse> PostJsonAsync<TResponse, TRequest>(string url, TRequest request, IDictionary<string, string> headers);

        /// <summary>
        /// POST the parameters as a form (application/x-www-form-urlencoded) body.
        /// </summary>
        Task<TResponse> PostParametersAsync<TResponse>(string url, IDictionary<string, object> parameters, IDictionary<string, string> headers);

        /// <summary>
        /// POST the form data as a form body and the parameters on the query string.
        /// </summary>
        Task<TResponse> PostFormAndParametersAsync<TResponse>(string url, IDictionary<string, object> formData, IDictionary<string, object> parameters, IDictionary<string, string> headers);
    }
}
