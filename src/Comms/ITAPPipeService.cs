using System.ServiceModel;

namespace BririLor.Comms
{
    [ServiceContract]
    public interface ITAPPipeService
    {
        [OperationContract]
        Task<string> SendData(string data);
    }
}
