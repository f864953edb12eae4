using System.Diagnostics;
using System.ServiceModel;

namespace BririLor.Comms
{
    public class TAPDebuggingClient: IDisposable
    {

        public string Id { get; private set; }

        private ITAPDebuggingService? client;
        private ChannelFactory<ITAPDebuggingService>? factory;

        public TAPDebuggingClient(string PID)
        {   
            Id = $"TAP.Runtime_{PID}";


            var binding = new NetNamedPipeBinding();
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.TransferMode = TransferMode.Buffered;
            binding.ReaderQuotas.MaxDepth = 32;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = 4096;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.None;
            var endpoint = new EndpointAddress($"net.pipe://localhost/{Id}");

            factory = new ChannelFactory<ITAPDebuggingService>(binding, endpoint);
        }

        public async Task<bool> SetHttpContext(string request, int timeout = 20)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();

            while (timer.Elapsed.Seconds < timeout)
            {
                try
                {
                    client = factory.CreateChannel();
                    if ((bool)client.SetHttpContext(request))
                    {
                        Console.WriteLine("Successfully set HTTP Context.");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Could not set HTTP Context, retrying.");
                }
                await Task.Delay(1000);
            }

            Console.WriteLine("Could not set HTTP Context, giving up.");
            return false;
        }

        public async Task<bool> SetHttpAccessToken(string accessToken, int timeout = 20)
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();

            while (timer.Elapsed.Seconds < timeout)
            {
                try
                {
                    client = factory.CreateChannel();
                    if ((bool)client.SetHttpAccessToken(accessToken))
                    {
                        Console.WriteLine("Successfully set HTTP Access Token.");
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Could not set HTTP Access Token, retrying.");
                }
                await Task.Delay(1000);
            }

            Console.WriteLine("Could not set HTTP Access Token, giving up.");
            return false;
        }

        public void Close() 
        {
            ((IClientChannel)client).Close();
            factory.Close();
        }

        public void Dispose()
        {
            client = null;
            factory = null;
        }

    }
}
