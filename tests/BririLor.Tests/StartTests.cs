using System.Diagnostics;

namespace BririLor.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task StartCommandServesHeartbeatOverHttps()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh"))) root = Path.GetDirectoryName(root)!;
            using var gateway = Process.Start(new ProcessStartInfo("bash", [Path.Combine(root, "start.sh")]) { RedirectStandardOutput = true })!;
            var client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true });
            try
            {
                string? heartbeat = null;
                for (var timer = Stopwatch.StartNew(); heartbeat == null && timer.Elapsed < TimeSpan.FromMinutes(3); await Task.Delay(1000))
                {
                    try { heartbeat = await client.GetStringAsync("https://localhost:65001/"); } catch (HttpRequestException) { }
                }
                Assert.Equal("TAP Gateway Agent - 1.0.0.0", heartbeat);
                string outFile = Path.Combine(root, "src/bin/Debug/net10.0", DateTime.Now.ToString("yyyy_MM_dd") + "_out.txt");
                Assert.Contains("Now listening on: https://0.0.0.0:65001", File.ReadAllText(outFile));
            }
            finally
            {
                gateway.Kill(true);
            }
        }
    }
}
