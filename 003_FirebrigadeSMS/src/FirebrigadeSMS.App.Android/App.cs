/*
 * Application entry point that builds a generic host off the main thread and registers services.
 * It then initializes the database, restarts background jobs and schedules the next wake-up. Other
 * components must await InitializationTask before reading ContainerScope, which stays null until
 * the host has started. The class also counts started minus stopped activities to tell whether any
 * activity is visible.
 */
using Android.Runtime;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Contracts.IoC;
using Firebrigade.Core;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

[Application]
[SupportedOSPlatform("android28.0")]
public class App(IntPtr handle, JniHandleOwnership transfer) : Application(handle, transfer), Application.IActivityLifecycleCallbacks
{
    /// <summary>
    /// Changed only from lifecycle callbacks, which Android delivers on the main thread. A value
    /// above zero means at least one activity is between started and stopped.
    /// </summary>
    private static int _startedActivities;

    public static Task InitializationTask { get; private set; } = null!;
    public static bool IsInitialized { get; private set; }
    public static IServiceScope? ContainerScope { get; private set; }
    public static bool IsOnForeground => _startedActivities > 0;

    public override void OnCreate()
    {
        base.OnCreate();
        RegisterActivityLifecycleCallbacks(this);
        // Task.Run keeps host building and database setup off the main thread so OnCreate returns
        // quickly. An exception surfaces only to code that awaits this task.
        InitializationTask = Task.Run(InitializeAsync);
    }

    private async Task InitializeAsync()
    {
        var builder = Host.CreateEmptyApplicationBuilder(new HostApplicationBuilderSettings());
        builder.Services.AddSingleton<IHostLifetime, PhoneLifetime>();
        builder.Services.AddAutoInjectableTypes(typeof(AutoInjectableAttribute<>).Assembly, typeof(ContainerSetup).Assembly, typeof(App).Assembly);
        ContainerSetup.RegisterCoreServices(builder.Services);
        AndroidContainerSetup.RegisterAndroidServices(builder.Services, this);
        builder.Services.ConfigureHttpClientDefaults(client => client.ConfigurePrimaryHttpMessageHandler(() => new Xamarin.Android.Net.AndroidMessageHandler()));

        var host = builder.Build();
        await host.StartAsync();

        // The scope is kept for the rest of the process and is not disposed here, so scoped
        // services resolved from it live as long as the app.
        ContainerScope = host.Services.CreateScope();
        var services = ContainerScope.ServiceProvider;
        services.GetRequiredService<SQLiteHelper>().InitializeDatabase();
        services.GetRequiredService<IBackgroundJobManager>().RestartAll();
        WakeUpSchedulerHelper.ScheduleNextWakeUp(this, services.GetRequiredService<IAnalytics>());
        // Set only after all three steps have returned. An exception leaves this false and faults
        // InitializationTask instead.
        IsInitialized = true;
    }

    public void OnActivityStarted(Activity activity) => _startedActivities++;
    public void OnActivityStopped(Activity activity) => _startedActivities--;
    public void OnActivityCreated(Activity activity, Bundle? savedInstanceState) { }
    public void OnActivityResumed(Activity activity) { }
    public void OnActivityPaused(Activity activity) { }
    public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }
    public void OnActivityDestroyed(Activity activity) { }

    // The generic host gets no console lifetime on a phone: nothing here listens for console signals.
    private sealed class PhoneLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
