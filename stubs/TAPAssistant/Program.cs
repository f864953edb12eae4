// Stand-in for the TAP Assistant and the TAP Runtime, Windows desktop programs that these machines lack.
// Assistant mode, `TAPAssistant [user] [rdpPort] [runSeconds]` (defaults: the current user, 3389, 30):
// serves TAPAssistantPipe{user} (ACKNOWLEDGE_REQUEST; REMOTE_START starts this program in runtime mode
// for the solution) and stands for that user's remote desktop by accepting TCP connections on
// 127.0.0.1:{rdpPort}. Runtime mode, `TAPAssistant runtime {seconds} {solution} [parameters...]`: serves
// TAP.Runtime_{PID} (SetHttpContext, SetHttpAccessToken), then exits after {seconds} as the running solution.
using System.Diagnostics;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using BririLor.Comms;
using Newtonsoft.Json;

XNamespace contract = "http://tempuri.org/", xsi = "http://www.w3.org/2001/XMLSchema-instance";
var binding = new NetNamedPipeBinding();
XmlDictionaryReaderQuotas.Max.CopyTo(binding.ReaderQuotas);
var encoder = binding.CreateBindingElements().Find<MessageEncodingBindingElement>().CreateMessageEncoderFactory().Encoder;

if (args.FirstOrDefault() == "runtime")
{
    _ = Serve($"TAP.Runtime_{Environment.ProcessId}", (operation, value) =>
    {
        Console.WriteLine($"{operation}: {value}");
        return true;
    });
    Console.WriteLine($"Running {string.Join(' ', args.Skip(2))}");
    await Task.Delay(TimeSpan.FromSeconds(int.Parse(args[1])));
    return;
}

string user = args.ElementAtOrDefault(0) ?? Environment.UserName;
int rdpPort = int.Parse(args.ElementAtOrDefault(1) ?? "3389");
string runSeconds = args.ElementAtOrDefault(2) ?? "30";

var desktop = new TcpListener(IPAddress.Loopback, rdpPort);
desktop.Start();
var sessions = new List<TcpClient>();
_ = Task.Run(async () => { while (true) sessions.Add(await desktop.AcceptTcpClientAsync()); });

Console.WriteLine($"TAP Assistant stand-in for {user}; remote desktop on 127.0.0.1:{rdpPort}");
await Serve($"TAPAssistantPipe{user}", (operation, data) => Answer(JsonConvert.DeserializeObject<TAPPipeMessage>(data)!).Serialize());

TAPPipeMessage Answer(TAPPipeMessage request)
{
    switch (request.MessageType)
    {
        case TAPPipeMessageType.ACKNOWLEDGE_REQUEST:
            return new TAPPipeMessage("[ACK]", TAPPipeMessageType.ACKNOWLEDGE_REPLY, null);
        case TAPPipeMessageType.REMOTE_START:
            var runtime = Process.Start(Environment.ProcessPath!, new[] { "runtime", runSeconds }.Concat(request.Metadata));
            return new TAPPipeMessage($"Starting {request.Metadata[0]}", TAPPipeMessageType.REMOTE_STARTING, [runtime.Id.ToString()]);
        default:
            return new TAPPipeMessage($"{request.MessageType} is not served.", TAPPipeMessageType.ERROR, null);
    }
}

// Serves a contract's operations that take one string on a pipe, each connection's requests in turn:
// answer gets the operation's name and argument, and its result is the reply.
async Task Serve(string pipeName, Func<string, string, object> answer)
{
    while (true)
    {
        var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
        await pipe.WaitForConnectionAsync();
        _ = Task.Run(() =>
        {
            using (pipe)
            while (PipeFraming.Read(pipe, encoder) is Message request)
            {
                string operation = request.Headers.Action.Split('/').Last();
                var body = request.GetReaderAtBodyContents();
                body.ReadStartElement(operation, contract.NamespaceName);
                object result = answer(operation, body.ReadElementContentAsString());
                var value = new XElement(contract + (operation + "Result"), result);
                if (result is bool)
                    value.Add(new XAttribute(XNamespace.Xmlns + "b", "http://www.w3.org/2001/XMLSchema"), new XAttribute(xsi + "type", "b:boolean"));
                var reply = Message.CreateMessage(request.Version, request.Headers.Action + "Response",
                    new XElement(contract + (operation + "Response"), value).CreateReader());
                reply.Headers.RelatesTo = request.Headers.MessageId;
                PipeFraming.Write(pipe, reply, encoder);
            }
        });
    }
}
