/*
 * Fragment listing past alarm records, with contact names resolved from stored phone numbers, and
 * a line of reaction counts. Services and views are fetched once in OnCreateView, and each
 * OnResume reloads both lists, so changes made elsewhere show when the user returns. Errors during
 * loading go to analytics instead of escaping the async void handler.
 */
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;
using FirebrigadeSMS.App.Android.Adapters;
using Microsoft.Extensions.DependencyInjection;
using PhoneNumbers;
using System.Runtime.Versioning;
using Wolverine;

namespace FirebrigadeSMS.App.Android.Fragments;

[SupportedOSPlatform("android28.0")]
public class AlertRecordHistoryFragment : Fragment
{
    private MainActivity _activity = null!;
    private IAnalytics _analytics = null!;
    private IAlarmsStore _alarmsStore = null!;
    private IPhoneNumbersStore _phoneNumbersStore = null!;
    private IMessageBus _messageBus = null!;
    private ListView _lvAlertHistory = null!;
    private TextView _tvReactionStatistic = null!;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // Throws ArgumentNullException if the host is not a MainActivity or there is no host.
        _activity = Guard.GetRequiredValueOfType<MainActivity>(Activity, nameof(Activity));

        var sp = App.ContainerScope!.ServiceProvider;
        _analytics = sp.GetRequiredService<IAnalytics>();
        _alarmsStore = sp.GetRequiredService<IAlarmsStore>();
        _phoneNumbersStore = sp.GetRequiredService<IPhoneNumbersStore>();
        _messageBus = sp.GetRequiredService<IMessageBus>();

        var view = Guard.GetRequiredValueOfType<View>(inflater.Inflate(Resource.Layout.fragment_alert_record_history, container, false));
        _lvAlertHistory = view.FindRequiredViewById<ListView>(Resource.Id.lv_alert_records);
        _tvReactionStatistic = view.FindRequiredViewById<TextView>(Resource.Id.tv_reaction_statistic);

        return view;
    }

    public override async void OnResume()
    {
        base.OnResume();

        try
        {
            var phoneUtil = PhoneNumberUtil.GetInstance();
            var phoneNumbers = _phoneNumbersStore.Get();
            var records = _alarmsStore.Get();
            // Each record takes the name of the first stored number that libphonenumber rates an
            // exact, national-number or short national-number match. Numbers written differently
            // can still match, and no match leaves ContactName null.
            records.ForEach(r => r.ContactName = phoneNumbers.FirstOrDefault(p => phoneUtil.IsNumberMatch(r.Contact ?? string.Empty, p.Phone)
                is PhoneNumberUtil.MatchType.EXACT_MATCH or PhoneNumberUtil.MatchType.NSN_MATCH or PhoneNumberUtil.MatchType.SHORT_NSN_MATCH)?.Name);
            // Everything up to the first await runs synchronously inside OnResume; only the
            // statistic update after the await is posted with RunOnUiThread.
            _lvAlertHistory.Adapter = new AlarmsListAdapter(_activity, records, _alarmsStore, _analytics);

            var statistic = await _messageBus.InvokeAsync<AlertReactionStatistic>(new GetAlertReactionStatisticQuery());
            // The string resource takes the positive, negative and none counts in that order.
            _activity.RunOnUiThread(() => _tvReactionStatistic.Text = _activity.GetString(Resource.String.alert_reaction_statistic,
                statistic.PositiveCount, statistic.NegativeCount, statistic.NoneCount));
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex, "Load alert record history failed.");
        }
    }
}
