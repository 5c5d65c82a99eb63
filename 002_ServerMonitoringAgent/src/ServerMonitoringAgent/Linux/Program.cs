/*
 * Runs the agent as a generic host with Worker as its hosted service.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ServerMonitoringAgent.Linux;

Host.CreateDefaultBuilder(args)
    .ConfigureServices(services => services.AddHostedService<Worker>())
    .Build()
    .Run();
