// Stand-in for System.ServiceModel.NetNamedPipe's NetNamedPipeBinding, which is not served here.
// It carries the requests of a ChannelFactory<T> over a local named pipe whose name is the
// endpoint address's path (net.pipe://localhost/{name}), each message text-encoded and framed by
// PipeFraming, which the server end (stubs/TAPAssistant) shares.
using System.IO.Pipes;
using System.Net.Security;
using System.ServiceModel.Channels;
using System.Xml;

namespace System.ServiceModel
{
    public class NetNamedPipeBinding : Binding
    {
        public long MaxBufferPoolSize { get; set; } = 524288;
        public int MaxBufferSize { get; set; } = 65536;
        public long MaxReceivedMessageSize { get; set; } = 65536;
        public TransferMode TransferMode { get; set; }
        public XmlDictionaryReaderQuotas ReaderQuotas { get; } = new XmlDictionaryReaderQuotas();
        public NetNamedPipeSecurity Security { get; } = new NetNamedPipeSecurity();
        public override string Scheme => "net.pipe";

        public override BindingElementCollection CreateBindingElements()
        {
            var encoding = new TextMessageEncodingBindingElement();
            ReaderQuotas.CopyTo(encoding.ReaderQuotas);
            var transport = new NamedPipeTransportBindingElement { MaxBufferPoolSize = MaxBufferPoolSize, MaxReceivedMessageSize = MaxReceivedMessageSize };
            return new BindingElementCollection { encoding, transport };
        }
    }

    public class NetNamedPipeSecurity
    {
        public NamedPipeTransportSecurity Transport { get; } = new NamedPipeTransportSecurity();
    }

    public class NamedPipeTransportSecurity
    {
        public ProtectionLevel ProtectionLevel { get; set; }
    }

    public static class PipeFraming
    {
        public static void Write(Stream pipe, Message message, MessageEncoder encoder)
        {
            var buffer = new MemoryStream();
            encoder.WriteMessage(message, buffer);
            pipe.Write(BitConverter.GetBytes((int)buffer.Length));
            buffer.WriteTo(pipe);
            pipe.Flush();
        }

        // Null where the other end has closed the pipe.
        public static Message? Read(Stream pipe, MessageEncoder encoder, long maxReceivedMessageSize = int.MaxValue)
        {
            var length = new byte[4];
            if (pipe.ReadAtLeast(length, 4, false) < 4) return null;
            int size = BitConverter.ToInt32(length);
            if (size > maxReceivedMessageSize) throw new QuotaExceededException($"The message of {size} bytes exceeds MaxReceivedMessageSize.");
            var data = new byte[size];
            pipe.ReadExactly(data);
            return encoder.ReadMessage(new MemoryStream(data), int.MaxValue);
        }

        internal static IAsyncResult Begin(Func<object?> work, AsyncCallback? callback, object? state)
        {
            var task = Task.Factory.StartNew(_ => work(), state);
            if (callback != null) task.ContinueWith(t => callback(t));
            return task;
        }

        internal static object? End(IAsyncResult result) => ((Task<object?>)result).GetAwaiter().GetResult();
    }

    class NamedPipeTransportBindingElement : TransportBindingElement
    {
        public override string Scheme => "net.pipe";
        public override BindingElement Clone() => new NamedPipeTransportBindingElement { MaxBufferPoolSize = MaxBufferPoolSize, MaxReceivedMessageSize = MaxReceivedMessageSize };
        public override bool CanBuildChannelFactory<TChannel>(BindingContext context) => typeof(TChannel) == typeof(IRequestChannel);
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context) =>
            (IChannelFactory<TChannel>)new NamedPipeChannelFactory(context, MaxReceivedMessageSize);
    }

    class NamedPipeChannelFactory : ChannelFactoryBase<IRequestChannel>
    {
        readonly MessageEncoder encoder;
        readonly long maxReceivedMessageSize;

        public NamedPipeChannelFactory(BindingContext context, long maxReceivedMessageSize) : base(context.Binding)
        {
            encoder = context.BindingParameters.Find<MessageEncodingBindingElement>().CreateMessageEncoderFactory().Encoder;
            this.maxReceivedMessageSize = maxReceivedMessageSize;
        }

        protected override IRequestChannel OnCreateChannel(EndpointAddress address, Uri via) => new NamedPipeRequestChannel(this, address, via);
        protected override void OnOpen(TimeSpan timeout) { }
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => PipeFraming.Begin(() => null, callback, state);
        protected override void OnEndOpen(IAsyncResult result) => PipeFraming.End(result);

        class NamedPipeRequestChannel : ChannelBase, IRequestChannel
        {
            readonly NamedPipeChannelFactory factory;
            NamedPipeClientStream? pipe;

            public NamedPipeRequestChannel(NamedPipeChannelFactory factory, EndpointAddress address, Uri via) : base(factory)
            {
                this.factory = factory;
                RemoteAddress = address;
                Via = via;
            }

            public EndpointAddress RemoteAddress { get; }
            public Uri Via { get; }

            public Message Request(Message message) => Request(message, DefaultSendTimeout);

            // Connects on the first call (the async open path does not reach OnOpen) and keeps the connection.
            public Message Request(Message message, TimeSpan timeout)
            {
                lock (this)
                {
                    try
                    {
                        if (pipe == null)
                        {
                            var client = new NamedPipeClientStream(".", Uri.UnescapeDataString(Via.AbsolutePath.Trim('/')), PipeDirection.InOut);
                            client.Connect(0);
                            pipe = client;
                        }
                        PipeFraming.Write(pipe, message, factory.encoder);
                        return PipeFraming.Read(pipe, factory.encoder, factory.maxReceivedMessageSize)
                            ?? throw new CommunicationException($"{Via} closed the pipe.");
                    }
                    catch (Exception ex) when (ex is IOException or TimeoutException)
                    {
                        Fault();
                        throw new EndpointNotFoundException($"There was no endpoint listening at {Via}.", ex);
                    }
                }
            }

            public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state) => BeginRequest(message, DefaultSendTimeout, callback, state);

            public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state) => PipeFraming.Begin(() => Request(message, timeout), callback, state);
            public Message EndRequest(IAsyncResult result) => (Message)PipeFraming.End(result)!;

            protected override void OnAbort() => pipe?.Dispose();
            protected override void OnClose(TimeSpan timeout) => pipe?.Dispose();
            protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state) => PipeFraming.Begin(() => { OnClose(timeout); return null; }, callback, state);
            protected override void OnEndClose(IAsyncResult result) => PipeFraming.End(result);
            protected override void OnOpen(TimeSpan timeout) { }
            protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => PipeFraming.Begin(() => null, callback, state);
            protected override void OnEndOpen(IAsyncResult result) => PipeFraming.End(result);
        }
    }
}
