using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using BririLor.Comms;
using BririLor.Model;

namespace BririLor.Tests
{
    public class StartSolutionTests
    {
        static Task<HttpResponseMessage> StartSolution(HttpClient client, string token, string botPath) =>
            client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "/StartSolution/") { Content = JsonContent.Create(new { token, botPath }) });

        static async Task<string> RunStatus(HttpClient client, string guid)
        {
            var list = JsonNode.Parse(await client.GetStringAsync("/status/list"))!.AsArray();
            return (string)list.Single(run => (string?)run!["id"] == guid)!["status"]!;
        }

        [Fact]
        public async Task StartSolutionStartsARuntimeAndRegistersTheRun()
        {
            using var assistant = new Assistant();
            var client = Gateway.Start();

            var response = await StartSolution(client, Gateway.Token, Gateway.Solution());

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var reply = JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
            Assert.Equal((int)TAPPipeMessageType.REMOTE_STARTING, (int)reply["tapResult"]!["messageType"]!);
            int pid = int.Parse((string)reply["tapResult"]!["metadata"]![0]!);
            Assert.True((bool)reply["tapToken"]!);
            string guid = (string)reply["tapGuid"]!;
            BotExecutionContext.GetJob(Guid.Parse(guid), out var job);
            Assert.Equal(pid, job.PID);
            Assert.True(assistant.Printed($"SetHttpAccessToken: {job.AccessToken}"));
            Assert.Equal("Running", await RunStatus(client, guid));

            SpinWait.SpinUntil(() => job.BotStatus == BotStatus.Stopped, 10000);
            Assert.Equal("Stopped", await RunStatus(client, guid));
        }

        [Fact]
        public async Task StartSolutionRefusesWrongTokenAndMissingFile()
        {
            using var assistant = new Assistant();
            var client = Gateway.Start();

            Assert.Equal(HttpStatusCode.Unauthorized, (await StartSolution(client, "wrong", Gateway.Solution())).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await StartSolution(client, Gateway.Token, "/no/such/solution.tap")).StatusCode);
        }

        [Fact]
        public async Task WithoutAssistantThereIsNoAck()
        {
            var client = Gateway.Start(timeout: 1);

            var response = await StartSolution(client, Gateway.Token, Gateway.Solution());

            Assert.Equal((HttpStatusCode)410, response.StatusCode);
            Assert.Equal("No ACK from Assistant.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task StartSolutionPayloadHandsTheRuntimeTheRequest()
        {
            using var assistant = new Assistant();
            var client = Gateway.Start();
            var form = Gateway.Form(("token", Gateway.Token), ("botPath", Gateway.Solution()), ("customer", "Hallett & Sons"));
            form.Add(new ByteArrayContent("invoice 17"u8.ToArray()), "invoice", "invoice.txt");

            var response = await client.PostAsync("/StartSolutionPayload/", form);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.True(assistant.Printed("{\"Key\":\"customer\",\"Value\":\"Hallett \\u0026 Sons\"}"));
            Assert.True(assistant.Printed($"\"Filename\":\"invoice.txt\",\"Content\":\"{Convert.ToBase64String("invoice 17"u8.ToArray())}\""));
        }

        [Fact]
        public async Task StartSolutionPayloadNeedsTokenAndBotPathInAForm()
        {
            var client = Gateway.Start();

            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/StartSolutionPayload/", Gateway.Form(("token", Gateway.Token)))).StatusCode);
            var json = JsonContent.Create(new { token = Gateway.Token, botPath = Gateway.Solution() });
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/StartSolutionPayload/", json)).StatusCode);
        }
    }
}
