using System.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Prism.Events;
using Solviren.App.Desktop.Data;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Client;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solviren.App.Desktop.Tests;

/// <summary>
/// The services as InjectionFluentAPI.DIContainer registers them, minus windows and view models,
/// with NLog logging and GlobalVariables.Settings set as the start sets them. ApplicationData
/// points at a fresh folder, so the database and the logs of a run land there.
/// </summary>
public static class TestServices
{
    public static string DataFolder { get; }

    public static IServiceProvider Provider { get; }

    static TestServices()
    {
        DataFolder = Directory.CreateTempSubdirectory("solviren-tests-").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);

        string databaseFile = ConfigurationManager.AppSettings["Database"]!;
        string databasePassword = ConfigurationManager.AppSettings["DBPassword"]!;

        var services = new ServiceCollection();
        services.AddLogging(l =>
        {
            l.SetMinimumLevel(LogLevel.Trace);
            l.AddNLog("nlog.config");
        });

        services.AddSingleton((m) => new SolvirenDBContext(databaseFile, databasePassword));
        services.AddSingleton<IGlobalSettings, GlobalSettings>();
        // Not here, as they need the WindowsDesktop runtime: ICoreService and IValidationService
        // (ValidationService derives from ViewModelBase), and INotifyService (a WinForms tray icon).
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IApplicationIdleService, ApplicationIdleService>();
        services.AddScoped<IAuditLogService, AuditLogService>();
        services.AddScoped<IAuthHistoryLogService, AuthHistoryLogService>();
        services.AddScoped<IPasskeyAuthenticator, PasskeyAuthenticator>();

        //services

        //repositories
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IAuditLogRepository, AuditLogRepository>();
        services.AddScoped<IAuthHistoryLogRepository, AuthHistoryLogRepository>();
        services.AddScoped<IGenericApiClient, GenericApiClient>();
        services.AddScoped<IScrampleApiClient, ScrampleApiClient>();

        services.AddScoped(typeof(IBaseRepository<>), typeof(BaseRepository<>));

        services.AddHttpClient<IGenericApiClient, GenericApiClient>(client =>
        {
            client.BaseAddress = new Uri(ConfigurationManager.AppSettings["ScrampleApiBaseUrl"]!);
            client.DefaultRequestHeaders.Add("Accept", "application/json");
        });

        services.AddSingleton<IEventAggregator, EventAggregator>();

        Provider = services.BuildServiceProvider();
        GlobalVariables.Settings = Provider.GetRequiredService<IGlobalSettings>();
    }
}
