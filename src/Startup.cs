using BririLor.Controllers;

namespace BririLor {

public static class TAP {
    public static IConfiguration Configuration { get; set; }
}


    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;


            TAP.Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();

            services.AddTransient<BotController>();
            services.AddTransient<BotStatusController>();
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseHttpsRedirection();

            app.UseRouting();

            

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
