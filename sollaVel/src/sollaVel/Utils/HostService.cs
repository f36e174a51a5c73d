using System;
using System.ServiceModel;
using sollaVel.ServiceReference;

namespace sollaVel.Utils
{
    public class HostService
    {
        /// <summary>
        /// A client of the declaration service at url, on a basic HTTP binding large enough for dossiers.
        /// </summary>
        public static ServicesClient CreateService(string url)
        {
            BasicHttpBinding binding = new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10)
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
            return new ServicesClient(binding, new EndpointAddress(url));
        }
    }
}
