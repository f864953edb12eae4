using System.IO.Pipes;
using Microsoft.Extensions.Configuration;
using BririLor.Model;

namespace BririLor.Comms;

public enum TAPPipeMessageType
{
    ACKNOWLEDGE_REQUEST,
    ACKNOWLEDGE_REPLY,
    START,
    CMD_START,
    REMOTE_START,
    STARTING,
    REMOTE_STARTING,
    CUSTOM,
    PENDING,
    ABORTED,
    UNAUTHORIZED,
    ERROR,
}
