using System.Net;
using System.Text.Json.Nodes;
using BririLor.Model;

namespace BririLor.Tests
{
    public class StatusTests
    {
        readonly HttpClient client = Gateway.Start();

        static BotExecution Run()
        {
            BotExecutionContext.ActiveJobs.Clear();
            var job = new BotExecution(Environment.ProcessId.ToString(), "/robots/report.tap");
            BotExecutionContext.AddJob(job);
            return job;
        }

        Task<HttpResponseMessage> Status(Guid guid, string accessToken) => Gateway.Status(client, guid, accessToken);

        Task<HttpResponseMessage> Update(Guid guid, string authorization, string output) =>
            client.SendAsync(new HttpRequestMessage(HttpMethod.Post, $"/update/{guid}") { Headers = { { "authorization", authorization } }, Content = new StringContent(output) });

        [Fact]
        public async Task ListShowsRunsWithoutTokens()
        {
            BotExecutionContext.ActiveJobs.Clear();
            Assert.Equal("No bots are running currently.", await client.GetStringAsync("/status/list"));

            var job = Run();
            var list = JsonNode.Parse(await client.GetStringAsync("/status/list"))!.AsArray();

            var run = Assert.Single(list)!;
            Assert.Equal(job.Id.ToString(), (string?)run["id"]);
            Assert.Equal("Running", (string?)run["status"]);
            Assert.Equal("/robots/report.tap", (string?)run["path"]);
            Assert.Null(run["accessToken"]);
        }

        [Fact]
        public async Task StatusNeedsTheRunsAccessToken()
        {
            BotExecutionContext.ActiveJobs.Clear();
            Assert.Equal("No bots are running currently.", await (await Status(Guid.NewGuid(), "")).Content.ReadAsStringAsync());

            var job = Run();
            var status = await Status(job.Id, job.AccessToken);
            var reply = JsonNode.Parse(await status.Content.ReadAsStringAsync())!;
            Assert.Equal(job.Id.ToString(), (string?)reply["id"]);
            Assert.Equal("Running", (string?)reply["status"]);

            Assert.Equal(HttpStatusCode.Unauthorized, (await Status(job.Id, "wrong")).StatusCode);
            var unknown = Guid.NewGuid();
            Assert.Equal($"No bot with guid={unknown} is registered.", await (await Status(unknown, job.AccessToken)).Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task UpdateStoresOutputShownByStatus()
        {
            var job = Run();
            Assert.Equal(HttpStatusCode.OK, (await Update(job.Id, job.AccessToken, "42 invoices booked")).StatusCode);
            var reply = JsonNode.Parse(await (await Status(job.Id, job.AccessToken)).Content.ReadAsStringAsync())!;
            Assert.Equal("42 invoices booked", (string?)reply["output"]);

            Assert.Equal(HttpStatusCode.Unauthorized, (await Update(job.Id, "wrong", "forged")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await Update(Guid.NewGuid(), job.AccessToken, "lost")).StatusCode);
            Assert.Equal("42 invoices booked", job.Output);
        }
    }
}
