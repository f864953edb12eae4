using Microsoft.AspNetCore.Mvc;
using BririLor.Model;

namespace BririLor.Controllers
{
    [ApiController]
    [Route("[controller]")]
    public class BotStatusController : ControllerBase
    {
        [HttpGet]
        [Route("/status/{guid}")]
        public async Task<IActionResult> GetStatus(Guid guid) 
        {
            if (BotExecutionContext.ActiveJobs.Count == 0)
            {
                return Ok("No bots are running currently.");
            }


            KeyValuePair<Guid, BotExecution> job = BotExecutionContext.ActiveJobs.Where(x => x.Value.Id == guid).FirstOrDefault();

            if (job.Value == null)
            {
                return Ok($"No bot with guid={guid} is registered.");
            }

            if (Request.Headers["accessToken"].ToString() != job.Value.AccessToken)
            {
                return Unauthorized("Access Token does not match.");
            }

            var reply = new
            {
                Id = job.Value.Id,
                Status = job.Value.BotStatus.ToString(),
                Path = job.Value.BotPath,
                StartTime = job.Value.StartTime,
                Output = job.Value.Output
            };
            return Ok(reply);
        }

        [HttpGet]
        [Route("/status/list")]
        public async Task<IActionResult> List()
        {
            if (BotExecutionContext.ActiveJobs.Count == 0)
            {
                return Ok("No bots are running currently.");
            }

            var jobsDescriptors =  BotExecutionContext.ActiveJobs.Select(x => new {Id = x.Value.Id, Status = x.Value.BotStatus.ToString(), Path = x.Value.BotPath, StartTime = x.Value.StartTime });

            return Ok(jobsDescriptors);
        }

        [HttpPost]
        [Route("/update/{guid}")]
        public async Task<IActionResult> UpdateStatus(Guid guid)
        {
            KeyValuePair<Guid, BotExecution> job = BotExecutionContext.ActiveJobs.Where(x => x.Value.Id == guid).FirstOrDefault();

            if (job.Value == null)
            {
                return BadRequest("No such bot with GUID=" + guid.ToString());
            }

            if (job.Value.AccessToken != Request.Headers["authorization"])
            {
                return Unauthorized("Invalid access token!");
            }


            using (var reader = new StreamReader(Request.Body))
            {
                string body = await reader.ReadToEndAsync();

                job.Value.setOutput(body);

                return Ok($"Job {guid} output updated successfully.");
            }
        }

    }
}
