using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace sollaVel.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName = "ProcessResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped = true)]
    public class ProcessResponse
    {

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 0)]
        public string ProcessResult;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 1)]
        public object[] outputVal;

        public ProcessResponse()
        {
        }

        public ProcessResponse(string ProcessResult, object[] outputVal)
        {
            this.ProcessResult = ProcessResult;
            this.outputVal = outputVal;
        }
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class ServicesClient : ClientBase<IServices>, IServices
    {

        public ServicesClient()
        {
        }

        public ServicesClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public ServicesClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServicesClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ServicesClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        ProcessResponse IServices.Process(ProcessRequest request)
        {
            return base.Channel.Process(request);
        }

        public string Process(string token, string userId, string password, string serviceId, string functionCode, string inputParams, byte[] fileAttachment, ref object[] outputVal)
        {
            ProcessRequest inValue = new ProcessRequest();
            inValue.token = token;
            inValue.userId = userId;
            inValue.password = password;
            inValue.serviceId = serviceId;
            inValue.functionCode = functionCode;
            inValue.inputParams = inputParams;
            inValue.fileAttachment = fileAttachment;
            inValue.outputVal = outputVal;
            ProcessResponse retVal = ((IServices)(this)).Process(inValue);
            outputVal = retVal.outputVal;
            return retVal.ProcessResult;
        }

        public Task<ProcessResponse> ProcessAsync(ProcessRequest request)
        {
            return base.Channel.ProcessAsync(request);
        }
    }
}
