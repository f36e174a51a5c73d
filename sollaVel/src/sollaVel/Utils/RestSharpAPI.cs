using Newtonsoft.Json;
using RestSharp;

namespace sollaVel.Utils
{
    public class RestSharpAPI
    {
        /// <summary>
        /// Asks the portal's file API for the file at duongDan; returns its content in base64, or null.
        /// </summary>
        public static string CallAPIUsingRestSharp(string baseUrl, string resource, string token, string duongDan, Method method)
        {
            RestClient client = new RestClient(baseUrl);
            RestRequest request = new RestRequest(resource, method);
            request.AddHeader("Authorization", "Bearer " + token);
            request.AddJsonBody(new { duongDan = duongDan });
            IRestResponse response = client.Execute(request);
            if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
            {
                ErrorLog.WriteToErrorLog(sollaVel.ZALDEZO.ZaldezoSign.fileLog, response.StatusCode + " " + response.ErrorMessage, "", "CallAPIUsingRestSharp", duongDan);
                return null;
            }
            return response.Content;
        }

        /// <summary>
        /// Posts request as JSON to the Cloud CA's resource; returns the response's JSON text, or null.
        /// </summary>
        public static string CallApiToCloudCa(string url, string resource, string token, object request, Method method)
        {
            RestClient client = new RestClient(url);
            RestRequest restRequest = new RestRequest(resource, method);
            restRequest.AddHeader("Authorization", "Bearer " + token);
            restRequest.AddParameter("application/json", JsonConvert.SerializeObject(request), ParameterType.RequestBody);
            IRestResponse response = client.Execute(restRequest);
            if (!response.IsSuccessful)
            {
                ErrorLog.WriteToErrorLog(sollaVel.ZALDEZO.ZaldezoSign.fileLog, response.StatusCode + " " + response.ErrorMessage, response.Content, "CallApiToCloudCa", resource);
                return null;
            }
            return response.Content;
        }
    }
}
