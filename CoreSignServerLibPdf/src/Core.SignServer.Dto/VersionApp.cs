using System.Collections.Generic;

namespace Core.SignServer.Dto
{
    /// <summary>
    /// The version file beside the program.
    /// </summary>
    public class VersionApp
    {
        public string vrs { get; set; }
        public string urlCloudCa { get; set; }
        public string serviceEndpointAddress1 { get; set; }
        public string serviceEndpointAddress2 { get; set; }
        public List<ClusterConfig> clusters { get; set; }
    }

    public class ClusterConfig
    {
        public string name { get; set; }
        public string url { get; set; }
    }
}
