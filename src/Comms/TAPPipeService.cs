using Newtonsoft.Json;
using System.Diagnostics;
using System.ServiceModel;

namespace BririLor.Comms
{
    public class TAPPipeService: IDisposable
    {
        public string PipeName
        {
            get
            {
                return factory.Endpoint.Address.Uri.AbsolutePath;
            }
        }

        private ITAPPipeService? client;
        private ChannelFactory<ITAPPipeService>? factory;
        private string username;

        public TAPPipeService(string username) 
        { 
            this.username = username;
            this.CreatePipe();
        }
        public void Close()
        {
            ((IClientChannel)client).Close();
            factory.Close();
        }

        private void CreatePipe()
        {
            var binding = new NetNamedPipeBinding();
            binding.MaxBufferPoolSize = 1024;
            binding.MaxBufferSize = 1048576;
            binding.MaxReceivedMessageSize = 1048576;

            factory = new ChannelFactory<ITAPPipeService>(binding, new
                    EndpointAddress($"net.pipe://localhost/TAPAssistantPipe{username}")
                );
            
            client = factory.CreateChannel();
        }

        public async Task<TAPPipeMessage> StartBot(string robotPath)
        {
            TAPPipeMessage message = await StartBot(robotPath, null);
            return message;
        }

        public async Task<TAPPipeMessage> StartBot(string robotPath, string[]? parameters)
        {
            string[] botParams = [robotPath];
            if (parameters != null) 
            { 
                botParams = botParams.Concat(parameters).ToArray();
            }
            

            TAPPipeMessage tapRequestMessage = new TAPPipeMessage("GatewayAgent_StartBot", TAPPipeMessageType.REMOTE_START, botParams);
            
            var response = await client.SendData(JsonConvert.SerializeObject(tapRequestMessage));

            TAPPipeMessage responseMessage = JsonConvert.DeserializeObject<TAPPipeMessage>(response);

            return responseMessage;
        }

        public bool IsConnected
        {
            get 
            {
                var x = (IClientChannel)client;

                if (x.State == CommunicationState.Opened) { return true; }
                return false;
            }
        }

        public async Task<bool> Ack(int timeout = 0)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            while (timer.Elapsed.Seconds < timeout)
            {
                try
                {
                    client = factory.CreateChannel();

                    TAPPipeMessage tapRequestMessage =  new TAPPipeMessage("[REMOTE]", TAPPipeMessageType.ACKNOWLEDGE_REQUEST, null);
                    var response = await client.SendData(JsonConvert.SerializeObject(tapRequestMessage));
                    TAPPipeMessage tapMessage = JsonConvert.DeserializeObject<TAPPipeMessage>(response);
                    if (tapMessage.MessageType == TAPPipeMessageType.ACKNOWLEDGE_REPLY)
                    {
                        return true;
                    }
                }
                catch (Exception ex) { }

                await Task.Delay(1000);
            }
            return false;

        }

        private async Task<bool> Ack()
        {
            try
            {

                TAPPipeMessage tapRequestMessage = new TAPPipeMessage("[REMOTE]", TAPPipeMessageType.ACKNOWLEDGE_REQUEST, null);
                var response = await client.SendData(JsonConvert.SerializeObject(tapRequestMessage));

                TAPPipeMessage tapMessage = JsonConvert.DeserializeObject<TAPPipeMessage>(response);
                if (tapMessage.MessageType == TAPPipeMessageType.ACKNOWLEDGE_REPLY)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return false;

        }

        public void Dispose()
        {
            client = null;
            factory = null;
        }
    }
}
