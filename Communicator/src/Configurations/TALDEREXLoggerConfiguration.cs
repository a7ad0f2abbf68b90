/*
 * Builds the application's Serilog logger from configuration. It chooses a minimum level by
 * environment and stamps every event with environment, application, operator and version values.
 * Each event also gets user and company context, and events go to an HTTP log sink whose URL comes
 * from configuration. ConfigureLogger resolves an HttpClient, and through the enricher the global
 * properties, from the MVVM Light container, so both must be registered before it is called.
 */
using Microsoft.Extensions.Configuration;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using System.Net.Http;
using GalaSoft.MvvmLight.Ioc;
using Serilog.Sinks.ZalmenixLog;
using ViewModels.Globals;

namespace Communicator.Configurations
{

    public class TALDEREXLoggerConfiguration
    {
        private readonly IConfiguration configuration;

        public TALDEREXLoggerConfiguration(IConfiguration configuration)
        {
            this.configuration = configuration;
        }
        public ILogger ConfigureLogger()
        {
            var minLevel = LogEventLevel.Information;
            var enrichers = new[]
            {
                new ContextEnricher()
            };
            // The comparison is exact and case-sensitive. "development" lowers the level to Debug,
            // while "Development" or a missing key keeps Information.
            if (configuration["Environment"] == "development")
            {
                minLevel = LogEventLevel.Debug;
            }
            var logger = new LoggerConfiguration()
            .MinimumLevel.Is(minLevel);
            // The Application setting is written under two property names, application and
            // programName.
            return logger.Enrich.WithProperty("runningenv", configuration["Environment"])
                .Enrich.WithProperty("application", configuration["Application"])
                .Enrich.WithProperty("whitelabel", configuration["WLoperatorID"])
                .Enrich.WithProperty("RequestContext_ApplicationVersion", configuration["Version"])
                .Enrich.WithProperty("programName", configuration["Application"])
                .Enrich.With(enrichers)
                .Enrich.FromLogContext()
                .WriteTo.ZalmenixLogSink(
                    GetZalmenixLogSinkOptions(configuration["LogURL"],
                            SimpleIoc.Default.GetInstance<HttpClient>())
                    )
                .CreateLogger();
        }

        private ZalmenixLogSinkOptions GetZalmenixLogSinkOptions(string url, HttpClient client)
        {
            return new ZalmenixLogSinkOptions
            {
                HttpClient = client,
                LogServiceUrl = url
            };
        }
        private class ContextEnricher : ILogEventEnricher
        {
            private readonly IGlobalProperty globalProperty;

            public ContextEnricher()
            {
                // The global properties are resolved once, here. Username and employee are read
                // again on every event, so each event carries the values current when it is
                // logged.
                globalProperty = SimpleIoc.Default.GetInstance<IGlobalProperty>();
            }

            public void Enrich(
                LogEvent logEvent,
                ILogEventPropertyFactory propertyFactory)
            {
                // AddPropertyIfAbsent leaves a property already on the event untouched, so a value
                // set on the event itself wins over this context.
                logEvent.AddPropertyIfAbsent(propertyFactory
                    .CreateProperty("RequestContext_User", globalProperty?.Username));

                logEvent.AddPropertyIfAbsent(propertyFactory
                    .CreateProperty("RequestContext_Login", globalProperty?.Username));

                logEvent.AddPropertyIfAbsent(propertyFactory
                    .CreateProperty("RequestContext_EmployeeId", globalProperty?.Employee?.ID));

                logEvent.AddPropertyIfAbsent(propertyFactory
                    .CreateProperty("RequestContext_CompanyId", globalProperty?.Employee?.CompanyID));
            }
        }
    }
}
