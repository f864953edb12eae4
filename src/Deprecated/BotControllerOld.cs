using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace BririLor.Deprecated {
    public class BotControllerOld
    {
    }
}
