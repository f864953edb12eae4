using System.Diagnostics;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;

// The tests share this machine's pipe names, ports and the gateway's list of runs: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BririLor.Tests
{
    public static class Gateway
    {
        public const string Token = "test-token";

        // The program's own host on a test server, with the callers' token and the Assistant's timeout as settings.
        public static HttpClient Start(int timeout = 10)
        {
            var host = Program.CreateHostBuilder([$"--Token={Token}", $"--Timeout={timeout}"])
                .ConfigureWebHost(web => web.UseTestServer())
                .Build();
            host.Start();
            return host.GetTestClient();
        }

        public static Task<HttpResponseMessage> Status(HttpClient client, Guid guid, string accessToken) =>
            client.SendAsync(new HttpRequestMessage(HttpMethod.Get, $"/status/{guid}") { Headers = { { "accessToken", accessToken } } });

        public static MultipartFormDataContent Form(params (string Key, string Value)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (key, value) in fields) form.Add(new StringContent(value), key);
            return form;
        }

        public static string Solution()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "solution");
            return path;
        }
    }

    // The TAP Assistant stand-in for the current user, started as a process; its runs live two seconds.
    public sealed class Assistant : IDisposable
    {
        public const int DesktopPort = 3390;
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Assistant()
        {
            var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "TAPAssistant"), [Environment.UserName, DesktopPort.ToString(), "2"]) { RedirectStandardOutput = true };
            process = new Process { StartInfo = start };
            process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            Printed("TAP Assistant stand-in");
        }

        // Whether the stand-in or one of its runtimes prints text within ten seconds.
        public bool Printed(string text) => SpinWait.SpinUntil(() =>
        {
            lock (output) return output.ToString().Contains(text);
        }, 10000);

        public void Dispose() => process.Kill(true);
    }
}
