using Newtonsoft.Json;

namespace BririLor.Comms
{
    public class TAPPipeMessage
    {
        public string Message { get; set; }
        public TAPPipeMessageType MessageType { get; set; }
        public string[] Metadata { get; set; } 

        public TAPPipeMessage(string Message, TAPPipeMessageType messageType, string[]? Metadata) 
        { 
            this.Message = Message; 
            this.MessageType = messageType;
            this.Metadata = Metadata;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
