namespace BririLor.Model;

public enum BotStatus
{
    Running,
    Stopped,
}
