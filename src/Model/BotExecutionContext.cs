using System.Collections.Concurrent;
using System.Diagnostics;

namespace BririLor.Model
{

    public class BotExecution
    {
        public Guid Id { get; set; }
        public string BotPath { get; private set; }
        public int PID { get; private set; }
        public string AccessToken { get; private set; }
        public string Output { get; private set; }
        public BotStatus BotStatus
        {
            get
            {
                var process = Process.GetProcesses().Where(x => x.Id == PID).FirstOrDefault();
                if (process != null)
                {
                    return BotStatus.Running;
                }
                else
                {
                    return BotStatus.Stopped;
                }
            }
        }
        public DateTime StartTime { get; set; }

        public BotExecution(string PID, string botPath) {
            this.Id = Guid.NewGuid();
            this.BotPath = botPath;
            this.PID = Convert.ToInt32(PID);
            this.StartTime = DateTime.Now;
            this.AccessToken = BririLor.Util.TokenGenerator.GenerateRandomOTP(128);
        }

        public BotExecution(string botPath) {
            this.Id = Guid.NewGuid();
            this.BotPath = botPath;
            this.StartTime = DateTime.Now;
            this.AccessToken = BririLor.Util.TokenGenerator.GenerateRandomOTP(128);
        }

        public void setPID(string PID) {
            this.PID = Convert.ToInt32(PID);
        }

        public void setOutput(string Output) {
            this.Output = Output;
        }
    }

    public static class BotExecutionContext
    {
        public static bool AddJob(BotExecution job) {
            return ActiveJobs.TryAdd(job.Id, job);
        }

        public static bool GetJob(Guid id, out BotExecution job) {
            return ActiveJobs.TryGetValue(id, out job);
        }

        public static bool RemoveJob(Guid id) {
            BotExecution job;
            return ActiveJobs.TryRemove(id, out job);
        }

        public static Guid AddNewJob(string PID, string Path)
        {
            var job = new BotExecution(PID, Path);
            AddJob(job);
            return job.Id;
        }

        public static ConcurrentDictionary<Guid, BotExecution> ActiveJobs { get; private set; } = new ConcurrentDictionary<Guid, BotExecution>();
    }

    public class BotRequest
    {
        public string botPath { get; set; }
        public string token { get; set; }
    }

    public class SessionBotRequest : BotRequest { 
        public string username { get; set; }
        public string password { get; set; }
        public string ip { get; set; }
        public int port { get; set; }
        public string domain { get; set; }
        public int colorDepth { get; set; }
        public int desktopHeight { get; set; }
        public int desktopWidth { get; set; }

        public void NormalizeConnectionSettings() {

            colorDepth = colorDepth == 0 ? 32 : colorDepth;
            desktopHeight = desktopHeight == 0 ? 768 : desktopHeight;
            desktopWidth = desktopWidth == 0 ? 1024 : desktopWidth;
        }
    }
}
