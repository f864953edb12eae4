using System.Net;
using System.Text.Json.Nodes;
using BririLor.Comms;

namespace BririLor.Tests
{
    public class StartRobotTests
    {
        static Task<HttpResponseMessage> StartRobot(HttpClient client, string token, string botPath, int port) =>
            client.PostAsync("/StartRobot/", Gateway.Form(("username", Environment.UserName), ("password", "secret"), ("ip", "127.0.0.1"), ("port", port.ToString()),
                ("domain", ""), ("colorDepth", ""), ("desktopHeight", ""), ("desktopWidth", ""), ("token", token), ("botPath", botPath)));

        [Fact]
        public async Task StartRobotOpensASessionAndStartsTheSolution()
        {
            using var assistant = new Assistant();
            var client = Gateway.Start();

            var response = await StartRobot(client, Gateway.Token, Gateway.Solution(), Assistant.DesktopPort);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var reply = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
            Assert.Equal((int)TAPPipeMessageType.REMOTE_STARTING, (int)reply["tapResult"]!["messageType"]!);
            var status = await Gateway.Status(client, Guid.Parse((string)reply["tapGuid"]!), (string)reply["tapAccessToken"]!);
            var run = JsonNode.Parse(await status.Content.ReadAsStringAsync())!;
            Assert.Equal("Running", (string?)run["status"]);
        }

        [Fact]
        public async Task StartRobotRefusesWithoutRemoteSession()
        {
            var client = Gateway.Start();
            int closedPort = Assistant.DesktopPort + 1;

            var response = await StartRobot(client, Gateway.Token, Gateway.Solution(), closedPort);

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
            Assert.Equal("Could not connect to remote session (RDP).", await response.Content.ReadAsStringAsync());
            Assert.Contains($"Failed to connect to 127.0.0.1:{closedPort}", File.ReadAllText("RemoteAccess.log"));
        }

        [Fact]
        public async Task StartRobotRefusesMissingFileAndWrongToken()
        {
            var client = Gateway.Start();

            Assert.Equal(HttpStatusCode.NotFound, (await StartRobot(client, Gateway.Token, "/no/such/solution.tap", Assistant.DesktopPort)).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await StartRobot(client, "wrong", Gateway.Solution(), Assistant.DesktopPort)).StatusCode);
        }
    }
}
