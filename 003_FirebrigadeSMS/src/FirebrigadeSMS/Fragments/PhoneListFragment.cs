/*
 * Shows the stored phone list entries and opens the contact form to add or edit one. OnCreateView
 * resolves the services, binds the views and wires the buttons. OnResume rebuilds the list adapter
 * from the store each time the screen shows. Editing passes the chosen entry's fields to
 * EditContactFragment as bundle arguments, and adding passes none.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Helpers;
using System;
using System.Runtime.Versioning;
using AndroidX.Fragment.App;
using FirebrigadeSMS.App.Android;
using FirebrigadeSMS.App.Android.Adapters;
using FirebrigadeSMS.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.App.Android.Fragments;

[SupportedOSPlatform("android28.0")]
public class PhoneListFragment : Fragment
{
    private MainActivity _activity;
    private IPhoneNumbersStore _phoneNumberStore;
    private IAnalytics _analytics;
    private IPreferenceStore _preferenceStore;
    private ILoaderService _loaderService;
    private PhoneListAdapter _phoneAdapter;
    private ListView _lvPhoneList;
    private Button _bAddContact;
    private ImageButton _ibHelp;
    private TextView _tvHelp;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        _activity = Guard.GetRequiredValueOfType<MainActivity>(Activity, nameof(Activity));

        // Get required services
        var sp = App.ContainerScope!.ServiceProvider;
        _phoneNumberStore = sp.GetRequiredService<IPhoneNumbersStore>();
        _analytics = sp.GetRequiredService<IAnalytics>();
        _preferenceStore = sp.GetRequiredService<IPreferenceStore>();
        _loaderService = sp.GetRequiredService<ILoaderService>();

        var view = inflater.Inflate(Resource.Layout.fragment_phone_list, container, false);

        InitUIElements(view);
        RegisterListeners();

        return view;
    }

    public override void OnResume()
    {
        base.OnResume();
        // Called directly, without the loader, so the store read runs on the UI thread during
        // resume.
        LoadPhoneList();
    }

    private void InitUIElements(View view)
    {
        // These lookups are not guarded like those in the other fragments, so a missing view
        // leaves its field null.
        _lvPhoneList = view.FindViewById<ListView>(Resource.Id.lv_phone_list);
        _bAddContact = view.FindViewById<Button>(Resource.Id.b_add_contact);
        _ibHelp = view.FindViewById<ImageButton>(Resource.Id.ib_phone_list_help);
        _tvHelp = view.FindViewById<TextView>(Resource.Id.tv_phone_list_help);

        // The help text stays visible only while "first_app_run" is true. A missing preference
        // defaults to true, so the text shows until that value is set to false.
        var firstAppRun = _preferenceStore.GetValue<bool>("first_app_run", true);
        if (!firstAppRun)
        {
            _tvHelp.Visibility = ViewStates.Gone;
        }
    }

    private void RegisterListeners()
    {
        _bAddContact!.Click += (s, e) =>
        {
            ShowEditContactFragment(Resource.String.menu_phone_list_add_entry);
        };

        _ibHelp!.Click += (s, e) =>
        {
            // Each tap flips the help text. If it is visible, show is false, so the text is hidden
            // and the question icon returns; otherwise the text appears with the exclamation icon.
            bool show = _tvHelp!.Visibility != ViewStates.Visible;
            _ibHelp.SetImageResource(show ? Resource.Drawable.android_exclamation_circle_solid_blue : Resource.Drawable.android_question_circle_solid_blue);
            _tvHelp!.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        };
    }

    /// <summary>
    /// Public variant that shows the loader around the reload.
    /// </summary>
    public void LoadPhoneListWithLoader()
    {
        _loaderService.RunWithLoader(_activity, () => LoadPhoneList());
    }

    private void LoadPhoneList()
    {
        var items = _phoneNumberStore.Get();

        // The adapter is replaced on every load; its callback ignores null rows and opens the form
        // for the tapped entry.
        _phoneAdapter = new PhoneListAdapter(_activity, items, _phoneNumberStore, (phone) =>
        {
            if (phone != null)
            {
                ShowEditContactFragment(Resource.String.menu_phone_list_edit_entry, phone);
            }
        });

        _lvPhoneList!.Adapter = _phoneAdapter;
        _phoneAdapter.NotifyDataSetChanged();
    }

    private void ShowEditContactFragment(int titleId, PhoneNumber phone = null)
    {
        _activity.ChangeTitle(titleId);
        var fragment = new EditContactFragment();
        // Each field of the tapped entry goes under its own "edit_" key; for a new entry Arguments
        // stays unset, so no fields are passed.
        if (phone != null)
        {
            var args = new Bundle();
            args.PutString("edit_name", phone.Name);
            args.PutString("edit_phone", phone.Phone);
            args.PutString("edit_filter_start", phone.FilterStart);
            args.PutString("edit_filter_contains", phone.FilterContains);
            args.PutBoolean("edit_incoming_call_alert", phone.ActivateAlertForIncomingCall);
            args.PutLong("edit_id", phone.Id);
            fragment.Arguments = args;
        }
        // Shows the back button before swapping in the form and recording the screen in the
        // history stack.
        _activity.ShowBackButton(true);
        _activity.ReplaceSecondaryFragment(fragment);
        _activity.AddToTheHistoryStack(ApplicationScreens.EditContsctForm);
    }
}
