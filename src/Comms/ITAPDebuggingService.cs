using System.ServiceModel;

namespace BririLor.Comms
{
    [ServiceContract]
    public interface ITAPDebuggingService
    {
        [OperationContract]
        bool IsStarted();

        [OperationContract]
        void Debug_StepIn();

        [OperationContract]
        string Debug_GetContextVariables();

        [OperationContract]
        bool Debug_SaveContextSnapshot(string filePath, out Exception ex);

        [OperationContract]
        object SetHttpContext(string serializedHttpRequestContext);

        [OperationContract]
        object SetHttpAccessToken(string accessToken);
    }
}
