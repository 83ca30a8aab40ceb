/*
 * Sets up the service's registrations and request pipeline: ConfigureServices adds framework
 * services, ConfigureContainer adds Autofac modules, and Configure orders the middleware. The
 * single name BasicAuthorizationAttribute.PolicyName serves as the authentication scheme, the
 * default scheme and the authorization policy, and the GraphQL endpoint requires that policy.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Autofac;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using FluentValidation.AspNetCore;
using GraphQL;
using ArchiveEpisodesService.Authorization;
using ArchiveEpisodesService.Filters;
using ArchiveEpisodesService.GraphQL;
using ArchiveEpisodesService.Hub;
using ArchiveEpisodesService.Modules;
using EpisodeQueueResolution;
using Prometheus;

namespace ArchiveEpisodesService
{
    public class Startup
    {
        // This method gets called by the runtime. Use this method to add services to the container.    
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddAutoMapper(cfg => { }, Assembly.GetExecutingAssembly());

            // SignalR sends keep-alives every 3 seconds, includes exception details in error
            // messages to clients, and can use MessagePack as well as JSON.
            services.AddSignalR(cfg => {
                cfg.EnableDetailedErrors = true;
                cfg.KeepAliveInterval = System.TimeSpan.FromSeconds(3);
            }).AddMessagePackProtocol();

            // Every controller action passes through ErrorResponseExceptionFilter. JSON properties
            // are camelCased and null values are left out of responses.
            services.AddControllers(options => options.Filters.Add<ErrorResponseExceptionFilter>())
            .AddJsonOptions(options => {
                options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
                options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
            });
            services.AddFluentValidationAutoValidation();

            #region Authentication
            // Registers BasicAuthenticationHandler under the policy name and makes it the default
            // scheme.
            services.AddAuthentication(BasicAuthorizationAttribute.PolicyName)
                .AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(BasicAuthorizationAttribute.PolicyName, b =>
                {
                });
            #endregion

            #region Authorization
            services.AddAuthorization(options =>
            {
                // The policy authenticates with that same scheme and admits only an authenticated
                // user.
                options.AddPolicy(BasicAuthorizationAttribute.PolicyName, new AuthorizationPolicyBuilder(BasicAuthorizationAttribute.PolicyName)
                    .RequireAuthenticatedUser().Build());
            });
            #endregion

            #region Swagger
            services.AddSwaggerGen(c =>
            {
                c.EnableAnnotations();
            });

            #endregion

            #region GraphQl
            // The schema is created once per request scope, and every graph type in its assembly
            // is registered.
            services.AddGraphQL(opts => opts
                .AddSchema<GraphqlSchema>(global::GraphQL.DI.ServiceLifetime.Scoped)
                .AddGraphTypes(typeof(GraphqlSchema).Assembly)
                .AddSystemTextJson());
            #endregion
        }

        public void ConfigureContainer(ContainerBuilder builder)
        {
            // Autofac lets a later registration of the same service take precedence, so where
            // modules overlap, their order decides which registration wins.
            builder.RegisterModule<ArchiveModule>();
            builder.RegisterModule<EpisodesModule>();
            builder.RegisterModule<DrivesModule>();
            builder.RegisterModule<AuthorizationModule>();
            builder.RegisterModule<ValidatorsModule>();
            builder.RegisterModule<GraphqlModule>();
            builder.RegisterModule<MigrationRegistrationModule>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Routing must run before authentication and authorization so they see the selected
            // endpoint. Both must run before the GraphQL middleware and the endpoints that rely on
            // them.
            app.UseHttpsRedirection()
               .UseRouting()
               .UseAuthentication()
               .UseAuthorization()
               .UseSwagger()
               .UseSwaggerUI(c =>
               {
                   c.SwaggerEndpoint("/swagger/v1/swagger.json", "Archive Episodes Service v1");
               })
               .UseGraphQL<GraphqlSchema>(configureMiddleware: opts => opts.AuthorizedPolicy = BasicAuthorizationAttribute.PolicyName)
               .UseGraphQLGraphiQL()
               .UseEndpoints(endpoints =>
               {
                   endpoints.MapControllers();
                   // The SignalR hub is served at /hub, and Prometheus metrics at their default
                   // path.
                   endpoints.MapHub<ArchiveEpisodesServiceHub>("/hub");
                   endpoints.MapMetrics();
               });
        }
    }
}
