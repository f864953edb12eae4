using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using FreeRDP;
using FreeRDP.Core;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using System.Reflection;

namespace BririLor {
    public class Program {
        static X509Certificate2 cert;
        public static void Do() {
        }
        private static string CertCrd = "<certificate-password>";
        public static void Main(string[] args) {

            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string outPath = Path.Combine(exePath, DateTime.Now.ToString("yyyy_MM_dd") + "_out.txt");

            FileStream fileStream = new FileStream(outPath, FileMode.Append);

            var writer = new StreamWriter(fileStream);
            writer.AutoFlush = true;

            Console.SetOut(writer);


            var exeDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            string certPath = Path.Combine(exeDir, "x509cert.pfx");
            cert = new X509Certificate2(certPath, CertCrd);

            var config = new ConfigurationBuilder().AddJsonFile("appsettings.json", false).Build();

            int port = config.GetValue<int>("ListenPort");

            CreateHostBuilder(args, port).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args, int port = 65001) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder => {
                    webBuilder.UseStartup<Startup>().UseKestrel(options => {

                        options.AddServerHeader = false;
                        options.Listen(IPAddress.Any, port, listenoptions => listenoptions.UseHttps(cert));
                    });
                })
                .UseWindowsService();

        
    }

    public static class RemoteManager {

        public static List<RDP> Clients = new List<RDP>();
        
        public static bool StartRemoteSession(string ip, string domain, string user, string pass, int port, 
            int HorizontalResolution, int VerticalResolution, int BitsPerPixel) {

            RDP client = new RDP();

            ConnectionSettings settings = new ConnectionSettings();

            settings.DesktopWidth = HorizontalResolution;
            settings.DesktopHeight = VerticalResolution;
            settings.ColorDepth = BitsPerPixel;


            client.Terminated += Client_Terminated;
            
            try {

                client.ErrorInfo += A_ErrorInfo;
                client.Connect(ip, domain, user, pass, port, settings);
                
            }
            catch(Exception ex) {

                File.AppendAllText("RemoteAccess.log", $"Failed to connect to {ip}:{port}. Reason: {ex.Message}" + Environment.NewLine);
                return false;
            }

            if (client.Connected) {

                File.AppendAllText("RemoteAccess.log", $"Successful connection to {ip}:{port}" + Environment.NewLine);
                Clients.Add(client);

                return true;
            }
            return false;
        }

        private static void Client_Terminated(object? sender, EventArgs e) {
            Console.WriteLine("Client Terminated: " + sender?.ToString() + Environment.NewLine + e.ToString());
            }


        private static void A_ErrorInfo(object? sender, ErrorInfoEventArgs e) {
            Console.WriteLine("Error: " + e.ErrorInfoMessage);
        }
    }
}
