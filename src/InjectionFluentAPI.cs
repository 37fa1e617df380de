/*
 * Registers the desktop app's database context, services, repositories, HTTP API client, windows
 * and view models in a dependency injection container through one extension method. The database
 * file and password come from the application config file and are checked before anything is
 * registered, so a missing setting stops startup with an exception. Lifetimes differ by kind: the
 * database context, settings, main window, notifier and event aggregator are singletons, most
 * services and repositories are scoped, and most page view models are transient.
 */
using Microsoft.Extensions.DependencyInjection;
using Prism.Events;
using Solviren.App.Desktop.Data;
using Solviren.App.Desktop.Data.Repository;
using Solviren.App.Desktop.Pages.Authentication;
using Solviren.App.Desktop.Pages.FAQ;
using Solviren.App.Desktop.Pages.Login;
using Solviren.App.Desktop.Pages.Registration;
using Solviren.App.Desktop.Pages.UserSession;
using Solviren.App.Desktop.Services;
using Solviren.App.Desktop.Services.Client;
using Solviren.App.Desktop.Services.Interface;
using Solviren.App.Desktop.Services.Models;
using Solviren.App.Desktop.ViewModels;
using Solviren.App.Desktop.Windows;
using System.Configuration;

namespace Solviren.App.Desktop
{
    internal static class InjectionFluentAPI
    {
        /// <summary>
        /// Extension on IServiceCollection so host setup can chain it; returns the same collection
        /// it was given.
        /// </summary>
        public static IServiceCollection DIContainer(this IServiceCollection services)
        {
            // Database initialization
            string? databaseFile = ConfigurationManager.AppSettings["Database"];
            string? databasePassword = ConfigurationManager.AppSettings["DBPassword"];

            // Check if the required settings are present
            if (string.IsNullOrEmpty(databasePassword))
            {
                throw new InvalidOperationException("Database password is not set");
            }
            if (string.IsNullOrEmpty(databaseFile))
            {
                throw new InvalidOperationException("Database file is not set");
            }

            // ingegreating database and repository and service
            services.AddSingleton((m) => new SolvirenDBContext(databaseFile, databasePassword));
            services.AddSingleton<IGlobalSettings, GlobalSettings>();
            services.AddScoped<ICoreService, CoreService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IApplicationIdleService, ApplicationIdleService>();
            services.AddScoped<IAuditLogService, AuditLogService>();
            services.AddScoped<IAuthHistoryLogService, AuthHistoryLogService>();
            services.AddScoped<IValidationService, ValidationService>();
            services.AddScoped<IPasskeyAuthenticator, PasskeyAuthenticator>();

            //services
            services.AddSingleton<MainWindow>();
            services.AddSingleton<INotifyService, NotifyService>();

            //repositories
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<IAuditLogRepository, AuditLogRepository>();
            services.AddScoped<IAuthHistoryLogRepository, AuthHistoryLogRepository>();
            services.AddScoped<IGenericApiClient, GenericApiClient>();
            services.AddScoped<IScrampleApiClient, ScrampleApiClient>();
            // Open generic registration: any IBaseRepository<T> resolves to BaseRepository<T> with
            // the same T.
            services.AddScoped(typeof(IBaseRepository<>), typeof(BaseRepository<>));

            // Typed HttpClient registration for IGenericApiClient; the configure delegate runs
            // when a client is created, so the base address setting is read then rather than at
            // startup.
            services.AddHttpClient<IGenericApiClient, GenericApiClient>(client =>
            {
                client.BaseAddress = new Uri(ConfigurationManager.AppSettings["ScrampleApiBaseUrl"]);
                client.DefaultRequestHeaders.Add("Accept", "application/json");
            });

            //viewmodel
            services.AddTransient<MainViewModel>();

            services.AddTransient<LoginViewModel>();
            services.AddTransient<RegistrationViewModel>();
            services.AddTransient<AuthenticationViewModel>();
            services.AddTransient<ConfirmRegistrationViewModel>();
            services.AddTransient<TwodigitAuthenticationViewModel>();
            services.AddTransient<UserSessionViewModel>();
            services.AddSingleton<HelpViewModel>();
            services.AddScoped<Pages.Version.VersionViewModel>();
            services.AddScoped<DeviceRemoveViewModel>();

            services.AddScoped<TwoDigitRegistrationViewModel>();
            services.AddScoped<OverWriteRegistrationViewModel>();
            services.AddScoped<WinHelloChoosePageViewModel>();
            // One shared event aggregator lets view models publish and subscribe to Prism events
            // across pages.
            services.AddSingleton<IEventAggregator, EventAggregator>();

            return services;
        }
    }
}
