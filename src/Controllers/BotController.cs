using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Garnora.GatewayAgent;
using Garnora.GatewayAgent.Helpers;
using BririLor.Comms;
using BririLor.Model;

namespace BririLor.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class BotController : ControllerBase
    {

        private readonly ILogger<BotController> _logger;
        private readonly string Token = TAP.Configuration.GetValue<string>("Token");
        private readonly int Timeout = TAP.Configuration.GetValue<int>("Timeout");

        public BotController(ILogger<BotController> logger)
        {
            _logger = logger;
        }

        [HttpGet]
        [Route("/")]
        public async Task<IActionResult> HeartBeat()
        {
            return Ok($"TAP Gateway Agent - {Assembly.GetExecutingAssembly().GetName().Version.ToString()}");
        }

        [HttpPost]
        [Consumes("application/json", "multipart/form-data")]
        [Route("/StartSolutionPayload/")]
        public async Task<IActionResult> StartBotWithPayload()
        {
            
            SerializableHttpRequest request = await HttpRequestFactory.CreateSerializableRequest(Request);
            string serializedRequest = JsonSerializer.Serialize(request);

            HttpFormContentKey? Key = request.FormData?.Keys.Where(req => req.Key == "token").FirstOrDefault();
            HttpFormContentKey? botPath = request.FormData?.Keys.Where(req => req.Key == "botPath").FirstOrDefault();
            if (Key == null || botPath == null)
            {
                return BadRequest("Request is not valid. Please include both \"token\" and \"botPath\" in the request form data.");
            }
            bool ackReceived = false;

            IPAddress? remoteAddress = Request.HttpContext.Connection.RemoteIpAddress;

            if (Token != Key.Value)
            {
                return StatusCode(401);
            }

            TAPPipeService client = new TAPPipeService(Environment.UserName);
           
            ackReceived = await client.Ack(Timeout);

            if (!client.IsConnected)
            {
                return StatusCode(410, $"No ACK from Assistant.");
            }
            else
            {
                if (ackReceived)
                {
                    Console.WriteLine($"Received ACK from {Environment.UserName} Assistant");
                }
                else
                {
                    return StatusCode(408);
                }
            }

            if (!System.IO.File.Exists(botPath.Value))
            {
                return StatusCode(404, $"Solution {botPath.Value} not found");
            }

            BotExecution job = new BotExecution(botPath.Value);

            string[] botParams = [$"httpcontext=true", $"gwaGuid={job.Id.ToString()}"];

            TAPPipeMessage result = await client.StartBot(botPath.Value,  botParams);

            string? PID = result.Metadata.FirstOrDefault();

            // Debugging client
            job.setPID(PID);

            TAPDebuggingClient debugClient = new TAPDebuggingClient(PID);

            bool syncResult = await debugClient.SetHttpContext(serializedRequest);

            bool tokenResult = await debugClient.SetHttpAccessToken(job.AccessToken);

            if (!syncResult)
            {
                return StatusCode(409, "Could not transfer Http Request Context to TAP Runtime.");
            }

            if (result.MessageType == TAPPipeMessageType.REMOTE_STARTING)
            {
                var response = new
                {
                   tapResult = result,
                   tapGuid = job.Id,
                   tapToken = tokenResult
                };

                BotExecutionContext.AddJob(job);

                return Ok(response);
            }
            else
            {
                return StatusCode(409, result.Message);
            }
        }


        [HttpGet]
        [Route("/StartSolution/")]
        public async Task<IActionResult> StartBot([FromBody] BotRequest req)
        {
            bool ackReceived = false;

            IPAddress? remoteAddress = Request.HttpContext.Connection.RemoteIpAddress;

            if (Token != req.token )
            {
                return StatusCode(401);
            }

            TAPPipeService client = new TAPPipeService(Environment.UserName);


            ackReceived = await client.Ack(Timeout);

            if (!client.IsConnected)
            {
                return StatusCode(410, $"No ACK from Assistant.");
            }
            else
            {
                if (ackReceived)
                {
                    Console.WriteLine($"Received ACK from {Environment.UserName} Assistant");
                }
                else
                {
                    return StatusCode(408);
                }
            }

            if (!System.IO.File.Exists(req.botPath))
            {
                return StatusCode(404, $"Solution {req.botPath} not found");
            }

            BotExecution job = new BotExecution(req.botPath);

            string[] botParams = [$"gwaGuid={job.Id.ToString()}"];
            TAPPipeMessage result = await client.StartBot(req.botPath, botParams);

            if (result.MessageType == TAPPipeMessageType.REMOTE_STARTING)
            {
                string? PID = result.Metadata.FirstOrDefault();

                TAPDebuggingClient debugClient = new TAPDebuggingClient(PID);
                bool tokenResult = await debugClient.SetHttpAccessToken(job.AccessToken);

                job.setPID(PID);

                var response = new
                {
                   tapResult= result,
                   tapGuid= job.Id,
                   tapToken = tokenResult
                };

                BotExecutionContext.AddJob(job);

                return Ok(response);
            }
            else
            {
                return StatusCode(409, result.Message);
            }
        }

        [HttpPost]
        [Route("/StartRobot/")]
        public async Task<IActionResult> RunSessionBot()
        {
            SerializableHttpRequest request = await HttpRequestFactory.CreateSerializableRequest(Request);
            string serializedRequest = JsonSerializer.Serialize(request);

            string? username = request.FormData.Keys.Where(req => req.Key == "username").FirstOrDefault()?.Value;
            string? password = request.FormData.Keys.Where(req => req.Key == "password").FirstOrDefault()?.Value;
            string? ip = request.FormData.Keys.Where(req => req.Key == "ip").FirstOrDefault()?.Value;
            int port = Convert.ToInt32(request.FormData.Keys.Where(req => req.Key == "port").FirstOrDefault()?.Value);
            string? domain = request.FormData.Keys.Where(req => req.Key == "domain").FirstOrDefault()?.Value;

            int colorDepth = Convert.ToInt32(request.FormData.Keys.Where(req => req.Key == "colorDepth" && req.Value != "").FirstOrDefault()?.Value);
            int height = Convert.ToInt32(request.FormData.Keys.Where(req => req.Key == "desktopHeight" && req.Value != "").FirstOrDefault()?.Value);
            int width = Convert.ToInt32(request.FormData.Keys.Where(req => req.Key == "desktopWidth" && req.Value != "").FirstOrDefault()?.Value);

            string? token = request.FormData.Keys.Where(req => req.Key == "token").FirstOrDefault()?.Value;
            string botPath = request.FormData.Keys.Where(req => req.Key == "botPath").FirstOrDefault()?.Value;

            if (colorDepth == 0)
                colorDepth = 32;
            if (height == 0)
                height = 768;
            if (width == 0)
                width = 1024;

            bool ackReceived = false;

            IPAddress? remoteAddress = Request.HttpContext.Connection.RemoteIpAddress;

            Console.WriteLine($"{DateTime.Now.ToString()} Connection from {remoteAddress?.ToString()}{System.Environment.NewLine}");
            if (!System.IO.File.Exists(botPath))
            {
                return StatusCode(404, $"Solution {botPath} not found.");
            }

            if (Token != token)
            {
                return StatusCode(401);
            }
            
            bool gatewayStart = RemoteManager.StartRemoteSession(ip, domain, username, password, port, width, height, colorDepth);
            if (!gatewayStart)
            {
                string message = $"Could not connect to remote session (RDP).";
                Console.WriteLine(message);
                return StatusCode(403, message);
            }

            TAPPipeService client = new TAPPipeService(username);

            Console.WriteLine($"Waiting for agent {client.PipeName} to become available... ");

            ackReceived = await client.Ack(Timeout);

            if (!client.IsConnected)
            {
                return StatusCode(410, $"No ACK from Assistant.");
            }
            else
            {
                if (ackReceived)
                {
                    Console.WriteLine($"Received ACK from {Environment.UserName} Assistant");
                }
                else
                {
                    return StatusCode(408);
                }
            }

            Console.WriteLine($"Sending start command for {client.PipeName} with {botPath}");

            BotExecution job = new BotExecution(botPath);
            string[] botParams = [$"httpcontext=true", $"gwaGuid={job.Id.ToString()}"];
            TAPPipeMessage result = await client.StartBot(botPath, botParams);

            string? PID = result.Metadata.FirstOrDefault();

            // Debugging client
            job.setPID(PID);

            TAPDebuggingClient debugClient = new TAPDebuggingClient(PID);

            bool syncResult = await debugClient.SetHttpContext(serializedRequest);

            bool tokenResult = await debugClient.SetHttpAccessToken(job.AccessToken);

            if (!syncResult)
            {
                return StatusCode(409, "Could not transfer Http Request Context to TAP Runtime.");
            }

            if (result.MessageType == TAPPipeMessageType.REMOTE_STARTING)
            {
                var response = new
                {
                    tapResult = result,
                    tapGuid = job.Id,
                    tapToken = tokenResult,
                    tapAccessToken = job.AccessToken
                };

                BotExecutionContext.AddJob(job);

                return Ok(response);
            }
            else
            {
                return StatusCode(409, result.Message);
            }
        }
    }
}
