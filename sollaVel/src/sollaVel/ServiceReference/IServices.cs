using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;

namespace sollaVel.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(ConfigurationName = "ServiceReference.IServices")]
    public interface IServices
    {
        [OperationContractAttribute(Action = "http://tempuri.org/IServices/Process", ReplyAction = "http://tempuri.org/IServices/ProcessResponse")]
        ProcessResponse Process(ProcessRequest request);

        [OperationContractAttribute(Action = "http://tempuri.org/IServices/Process", ReplyAction = "http://tempuri.org/IServices/ProcessResponse")]
        Task<ProcessResponse> ProcessAsync(ProcessRequest request);
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName = "Process", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class ProcessRequest
    {
        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 0)]
        public string token;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 1)]
        public string userId;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 2)]
        public string password;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 3)]
        public string serviceId;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 4)]
        public string functionCode;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 5)]
        public string inputParams;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 6)]
        public byte[] fileAttachment;

        [MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 7)]
        public object[] outputVal;
    }
}
