/*
 * Tests of the core layer run against the real service graph. Each bus test starts an App that
 * wipes the phone's data and builds a generic host with the Android context, SQLiteHelper,
 * auto-injected types and core services. It creates the schema, starts the host, and then sends
 * commands and queries through Wolverine's IMessageBus. Disposing an App first waits until a
 * marker analytics line is stored, and only then stops the host, so background log writes end
 * before the next test wipes the folder. The remaining tests drive SQLiteHelper, PreferenceStore
 * and AlertDeduplicationHelper directly against the same data folder.
 */
using Android.Graphics;
using AndroidStandIn;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Contracts.IoC;
using Firebrigade.Core;
using Firebrigade.Core.Commands;
using Firebrigade.Core.Enums;
using Firebrigade.Core.Events;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Implementations;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SQLite;
using Wolverine;

// All app data lives in one folder (/data/data/<package>), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Firebrigade.Tests.Core;

public class CoreTests
{
    /// <summary>
    /// The file SQLiteHelper is expected to create; the schema tests open it with a plain
    /// SQLiteConnection to inspect tables, columns and user_version.
    /// </summary>
    internal static readonly string DbPath = $"{Phone.DataDir}/databases/firebrigade_dbx.db";

    // A fresh install. Pooled connections still point at the old file, so they are closed once it is gone.
    static void FreshData()
    {
        Phone.ClearData();
        SQLiteAsyncConnection.ResetPool();
    }

    /// <summary>
    /// Gives null when no alarm has the id, which the merge test uses to prove the call record was
    /// deleted.
    /// </summary>
    static Task<AlarmRecord?> GetAlarm(IMessageBus bus, long id) => bus.InvokeAsync<AlarmRecord?>(new GetAlarmByIdQuery(id));

    // The services as the app builds them: auto-injected types, core services, the app's context, a started host.
    sealed class App : IAsyncDisposable
    {
        readonly IHost _host;
        App(IHost host) { _host = host; }
        public IMessageBus Bus => Get<IMessageBus>();
        public T Get<T>() where T : notnull => _host.Services.GetRequiredService<T>();

        /// <summary>
        /// Order matters: data is wiped before the host is built, and the schema is created before
        /// StartAsync, so the tables exist before any test command reaches the bus.
        /// </summary>
        public static async Task<App> StartAsync()
        {
            FreshData();
            var builder = Host.CreateApplicationBuilder();
            // SQLiteHelper takes a Context in its constructor, so the application context must be
            // in the container before SQLiteHelper is resolved.
            builder.Services.AddSingleton(Android.App.Application.Context);
            builder.Services.AddSingleton<SQLiteHelper>();
            // Scans both the contracts assembly, which holds AutoInjectableAttribute<>, and the
            // core assembly, which holds ContainerSetup.
            builder.Services.AddAutoInjectableTypes(typeof(AutoInjectableAttribute<>).Assembly, typeof(ContainerSetup).Assembly);
            ContainerSetup.RegisterCoreServices(builder.Services);
            var host = builder.Build();
            host.Services.GetRequiredService<SQLiteHelper>().InitializeDatabase();
            await host.StartAsync();
            return new App(host);
        }

        // Analytics writes its log lines in the background, in order: once a last line is stored, nothing more writes to this database.
        public async ValueTask DisposeAsync()
        {
            // A unique text, so the wait below cannot match a line from earlier work.
            var marker = Guid.NewGuid().ToString();
            Get<IAnalytics>().PublishInfo(marker);
            // Polls at most 500 times, 10 ms apart, which is about five seconds, reading up to
            // 1000 undispatched logs each time; if the marker never shows, the host is stopped
            // anyway.
            for (var i = 0; i < 500 && !(await Get<ILogsStore>().GetUndispatchedLogsAsync(1000)).Any(l => l.Message == marker); i++)
                await Task.Delay(10);
            await _host.StopAsync();
            _host.Dispose();
        }
    }

    [Fact]
    public async Task AddAlarm_TakesTheCategoryWhoseKeyTheMessageHolds()
    {
        await using var app = await App.StartAsync();
        var bus = app.Bus;
        // The category key is upper case "P-NB", while the message below holds "p-nb", so the
        // match is expected to ignore case. ParseColor on a six-digit colour gives alpha FF, hence
        // the expected 0xFFFF9E7D, which is negative as an int and needs the unchecked cast.
        app.Get<IIncidentCategoryStore>().Set(new IncidentCategory { Name = "Požár - nízká budova", KeyFiletr = "P-NB", Color = Color.ParseColor("#FF9E7D"), CategoryId = 2 });

        // The contact is given with surrounding spaces and is expected back trimmed.
        var withCategory = await GetAlarm(bus, await bus.InvokeAsync<long>(new AddAlarmCommand(" +420777111222 ", "VYJEZD PRO JSDH: p-nb Brno, Husova 5")));
        // A message holding no category key leaves the category name, key and colour null, and the
        // reaction at None.
        var without = await GetAlarm(bus, await bus.InvokeAsync<long>(new AddAlarmCommand("+420777111222", "Cvičení v 18:00")));

        Assert.Equal(("+420777111222", "Požár - nízká budova", "P-NB", unchecked((int)0xFFFF9E7D)), (withCategory!.Contact, withCategory.CategoryName, withCategory.CategoryKey, withCategory.Color));
        Assert.Equal(("Cvičení v 18:00", null, null, null), (without!.Message, without.CategoryName, without.CategoryKey, without.Color));
        Assert.Equal(AlertReaction.None, without.Reaction);
    }

    [Fact]
    public async Task Contact_IsAddedThenEdited()
    {
        await using var app = await App.StartAsync();
        var bus = app.Bus;
        var store = app.Get<IPhoneNumbersStore>();

        // With activateAlertForIncomingCall set, the contact is one of the numbers
        // GetAllCallPhoneNumbersQuery returns.
        await bus.InvokeAsync(new AddContactCommand("Operační středisko", "+420950111111", "JSDH", "POZAR", activateAlertForIncomingCall: true));
        var added = Assert.Single(store.Get());
        Assert.Single(await bus.InvokeAsync<IEnumerable<PhoneNumber>>(new GetAllCallPhoneNumbersQuery()));

        // The edit command takes no call-alert flag, and the test expects the flag to read false
        // afterwards, so the contact drops out of the call-number query.
        await bus.InvokeAsync(new EditContactCommand(added.Id, "KOPIS", "+420950222222", filterStart: null, filterContains: "VYJEZD"));
        var edited = Assert.Single(store.Get());
        Assert.Equal((added.Id, "KOPIS", "+420950222222", null, "VYJEZD", false), (edited.Id, edited.Name, edited.Phone, edited.FilterStart, edited.FilterContains, edited.ActivateAlertForIncomingCall));
        Assert.Empty(await bus.InvokeAsync<IEnumerable<PhoneNumber>>(new GetAllCallPhoneNumbersQuery()));
    }

    [Fact]
    public async Task Reaction_AndItsTimes_AreSetAndCounted()
    {
        await using var app = await App.StartAsync();
        var bus = app.Bus;
        var id = await bus.InvokeAsync<long>(new AddAlarmCommand("+420777111222", "P-NB Brno"));
        // A second alarm that never gets a reaction, so the statistic is expected to count it as
        // None: 1 None, 1 Positive, 0 Negative.
        await bus.InvokeAsync<long>(new AddAlarmCommand("+420777111222", "TP Brno"));

        await bus.InvokeAsync(new SetAlertReactionEvent(id, AlertReaction.Positive));
        // The reaction time and the station time are set as separate steps after the reaction, and
        // each must yield a formatted text.
        await bus.InvokeAsync(new SetAlertReactionTimeEvent(id));
        await bus.InvokeAsync(new DeviceReachedStationEvent(id));

        var alarm = await GetAlarm(bus, id);
        Assert.Equal(AlertReaction.Positive, alarm!.Reaction);
        Assert.NotNull(alarm.ReactionTimeFormatted);
        Assert.NotNull(alarm.TimeToStationFormatted);
        var statistic = await bus.InvokeAsync<AlertReactionStatistic>(new GetAlertReactionStatisticQuery());
        Assert.Equal((1, 1, 0), (statistic.NoneCount, statistic.PositiveCount, statistic.NegativeCount));
    }

    [Fact]
    public async Task Reaction_ForAMissingAlarm_Fails()
    {
        await using var app = await App.StartAsync();
        var bus = app.Bus;

        // A fresh database holds no alarms, so id 404 matches no row and the handler is expected
        // to throw.
        await Assert.ThrowsAsync<InvalidOperationException>(() => bus.InvokeAsync(new SetAlertReactionEvent(404, AlertReaction.Negative)));
    }

    // Log rows are written in the background at any moment: an alarm stored meanwhile still gets its own id.
    [Fact]
    public async Task AddAlarm_ReturnsItsOwnId_WhileLogRowsAreWritten()
    {
        await using var app = await App.StartAsync();
        // Fifty rounds make it likely that a log insert lands between an alarm's insert and the
        // reading of its id.
        for (var i = 0; i < 50; i++)
        {
            app.Get<IAnalytics>().PublishInfo("alarm coming");
            var id = await app.Bus.InvokeAsync<long>(new AddAlarmCommand("+420777111222", $"P-NB {i}"));
            Assert.Equal($"P-NB {i}", (await GetAlarm(app.Bus, id))?.Message);
        }
    }

    [Fact]
    public async Task CallAlertRecord_IsMergedIntoTheRealAlert()
    {
        await using var app = await App.StartAsync();
        var bus = app.Bus;
        // A call alert is stored as this placeholder contact and text, and then gets a reaction
        // before the real message arrives.
        var callId = await bus.InvokeAsync<long>(new AddAlarmCommand("Uknown", "Alert call detected"));
        await bus.InvokeAsync(new SetAlertReactionEvent(callId, AlertReaction.Positive));
        var call = await GetAlarm(bus, callId);
        var realId = await bus.InvokeAsync<long>(new AddAlarmCommand("+420777111222", "P-NB Brno"));

        // The merge is expected to delete the call record and give the real alarm the call's Date,
        // ReactionDate and reaction, while the real alarm keeps its own message.
        await bus.InvokeAsync(new RefreshCallAlertRecordCommand(callId, realId));

        var real = await GetAlarm(bus, realId);
        Assert.Null(await GetAlarm(bus, callId));
        Assert.Equal((call!.Date, call.ReactionDate, AlertReaction.Positive, "P-NB Brno"), (real!.Date, real.ReactionDate, real.Reaction, real.Message));
    }

    [Fact]
    public void InitializeDatabase_CreatesTheTablesOnANewDatabase()
    {
        FreshData();
        // No host here: the helper alone must create the database from nothing.
        new SQLiteHelper(Android.App.Application.Context).InitializeDatabase();

        using var db = new SQLiteConnection(DbPath);
        // Exactly these five tables; internal sqlite_ tables, such as sqlite_sequence from
        // AUTOINCREMENT, are excluded, and ORDER BY fixes the list order.
        Assert.Equal(["alarm_files", "alarms", "incident_categories", "logs", "phone_numbers"],
            db.QueryScalars<string>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"));
        Assert.Equal(19, db.ExecuteScalar<int>("PRAGMA user_version"));
    }

    [Fact]
    public void OnUpgrade_AddsTheMissingColumnsToAVersion18Database()
    {
        FreshData();
        // The directory must exist before SQLiteConnection can create the file.
        Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
        using (var old = new SQLiteConnection(DbPath))
        {
            // A version-18 schema built by hand: alarms lack the category and reaction columns,
            // phone_numbers lacks activateAlertForIncomingCall, and incident_categories lacks
            // category_id.
            old.Execute("CREATE TABLE phone_numbers (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE NOT NULL, phone TEXT UNIQUE NOT NULL, filter_start TEXT, filter_contains TEXT)");
            old.Execute("CREATE TABLE alarms (id INTEGER PRIMARY KEY AUTOINCREMENT, date TEXT NOT NULL, contact TEXT NOT NULL, message TEXT NOT NULL, note TEXT, color INTEGER NULL)");
            old.Execute("CREATE TABLE incident_categories (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT UNIQUE NOT NULL, filter_key TEXT UNIQUE NOT NULL, color INTEGER NOT NULL)");
            // One existing row, used to check that the upgrade keeps data in place.
            old.Execute("INSERT INTO incident_categories (name, filter_key, color) VALUES ('Požár', 'P-', 1)");
            old.Execute("PRAGMA user_version = 18");
        }

        new SQLiteHelper(Android.App.Application.Context).InitializeDatabase();

        using var db = new SQLiteConnection(DbPath);
        List<string> Columns(string table) => db.QueryScalars<string>($"SELECT name FROM pragma_table_info('{table}')");
        // Assert.Subset passes when the required columns form a subset of the table's actual
        // columns, so extra columns are allowed.
        Assert.Subset(Columns("alarms").ToHashSet(), new HashSet<string> { "category_name", "category_key", "reaction", "reactionDate", "reachedStationDate" });
        Assert.Contains("activateAlertForIncomingCall", Columns("phone_numbers"));
        Assert.Contains("category_id", Columns("incident_categories"));
        Assert.Equal("P-", db.ExecuteScalar<string>("SELECT filter_key FROM incident_categories"));
        Assert.Equal(19, db.ExecuteScalar<int>("PRAGMA user_version"));
    }

    [Fact]
    public void Preferences_KeepTheirTypes_AndAnIntRingtoneIsReadAsLong()
    {
        FreshData();
        var context = Android.App.Application.Context;
        var prefs = new PreferenceStore(context);
        // Stored as an int, while the ringtone is read back as a long further down.
        prefs.SetValue("ringtone", 8);
        prefs.SetValue("PrefsFirestationLat", 49.1951);
        prefs.SetValue("sounds", true);

        // A second store, so the reads go through what was persisted rather than the first
        // instance.
        var again = new PreferenceStore(context);
        // Must come before GetSavedAlarm: until then, reading the int-stored ringtone as long
        // throws; after GetSavedAlarm returns 8L, the same read gives 8L.
        Assert.Throws<InvalidCastException>(() => again.GetValue("ringtone", 0L));
        Assert.Equal(8L, again.GetSavedAlarm());
        // qa_phone was never set, so its default is returned.
        Assert.Equal((8L, 49.1951, true, "none"), (again.GetValue("ringtone", 0L), again.GetValue("PrefsFirestationLat", double.NaN), again.GetValue("sounds", false), again.GetValue("qa_phone", "none")));
    }

    [Fact]
    public void Deduplication_KnowsAnAlertByItsText_NotItsSender()
    {
        var dedup = new AlertDeduplicationHelper();

        // The first text has a doubled space and upper case; the second differs in case, spacing,
        // sender and source, yet counts as the same alert.
        Assert.True(dedup.ShouldTriggerAlert("+420777111222", "VYJEZD P-NB  Brno", "Sms"));
        Assert.False(dedup.ShouldTriggerAlert("KOPIS", "vyjezd P-NB Brno", "Notification"));
        // A different text from the first sender is a new alert.
        Assert.True(dedup.ShouldTriggerAlert("+420777111222", "VYJEZD TP Brno", "Sms"));
    }
}
