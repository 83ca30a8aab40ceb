using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Autofac;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using FluentValidation;
using GraphQL;
using GraphQL.Server;
using GraphQL.Server.Ui.GraphiQL;
using GraphQL.Types;
using Npgsql;
using Swashbuckle.AspNetCore.SwaggerUI;
using ArchiveEpisodesService.Services;
using ArchiveEpisodesService.Managers;
using ArchiveEpisodesService.Managers.Queries;
using ArchiveEpisodesService.Validators;
using ArchiveEpisodesService.Schemas;
using ArchiveEpisodesService.Receivers;
using ArchiveEpisodesService.Communication.Http;
using ArchiveEpisodesService.Database;
using ArchiveEpisodesService.Web.Database;
using ArchiveEpisodesService.Web.Database.Repository;
using ArchiveEpisodesService.Web.Services;
using ArchiveEpisodesService.Web.Authentication;
using ArchiveEpisodesService.Utils;
using ArchiveEpisodesService.Storage;
using AutoMapper;
using Prometheus;

namespace ArchiveEpisodesService
{
    public class Startup
    {
        // This method gets called by the runtime. Use this method to add services to the container.    
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddSingleton<IAuthenticationServiceClient, AuthenticationServiceClient>();
            services.AddTransient<IDrivesInfoProvider, DrivesInfoProvider>();
            services.AddTransient<IDrivesService, DrivesService>();
            services.AddTransient<IProcessService, ProcessService>();

            services.AddSingleton<EpisodeQueueService>();
            services.AddSingleton<IEpisodeQueueStatusProvider, EpisodeQueueService>();
            services.AddSingleton<IEpisodeQueueManager, EpisodeQueueService>();
            services.AddHostedService<EpisodeQueueService>();
            services.AddTransient<IEpisodeStateRepairer, EpisodeStateRepairer>();
            services.AddDbContext<DriveDbContext>(ServiceLifetime.Scoped);
            services.AddTransient<IDesignTimeDbContextFactory<DriveDbContext>, DbContextFactory>();

            services.AddAutoMapper(Assembly.GetExecutingAssembly());

            services.AddSignalR(cfg => {
                cfg.EnableDetailedErrors = true;
                cfg.KeepAliveInterval = System.TimeSpan.FromSeconds(3);
            });

            services.AddControllers()
            .AddJsonOptions(options => {
                options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                options.JsonSerializerOptions.IgnoreNullValues = true;
            });

            #region Authentication
            services.AddAuthentication(JwtAuthenticationDefaults.AuthenticationScheme)
                .AddScheme<AuthenticationSchemeOptions, JwtAuthenticationHandler>(JwtAuthenticationDefaults.AuthenticationScheme, b =>
                {
                });
            #endregion

            #region Authorization
            services.AddAuthorization(options =>
            {
                options.AddPolicy("admin-policy", new AuthorizationPolicyBuilder().AddRequirements(new RolesRequirement()
                {
                    AllowedRoles = new string[] { Role.Admin }
                }).Build());
            });
            #endregion

            #region Swagger
            services.AddSwaggerGen(c =>
            {
            });

            #endregion

            #region GraphQl
            services.AddSingleton<IManager, Manager>();
            services.AddGraphQL(opts =>
            {
            });
            #endregion
        }

        public void ConfigureContainer(ContainerBuilder builder)
        {
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseHttpsRedirection()
               .UseRouting()
               .UseAuthentication()
               .UseAuthorization()
               .UseSwagger()
               .UseSwaggerUI(c =>
               {
                   c.SwaggerEndpoint("/swagger/v1/swagger.json", "Archive Episodes Service v1");
                   c.SwaggerEndpoint("/swagger/v2/swagger.json", "Archive Episodes Service v2");
                   c.SwaggerEndpoint("/swagger/v3/swagger.json", "Archive Episodes Service v3");
               })
               .UseGraphQL<ISchema>()
               .UseGraphiQl("/graphql")
               .UseEndpoints(endpoints =>
               {
                   endpoints.MapControllers();
                   endpoints.MapMetrics();
               });
        }
    }
}
