/*
 * Binds the quick answer settings views (a phone number, plus a positive and a negative message,
 * each with a send checkbox) to stored preferences. InitUIElements must run first, because loading
 * and listener registration use the view fields it fills. LoadQuickAnswerSection copies the stored
 * values into the views. RegisterListeners attaches handlers that write every later edit back
 * under the same preference keys, so the views and the preferences share one set of keys.
 */
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;

namespace FirebrigadeSMS.App.Android.Controllers;

/// <summary>
/// Controller for the Quick Answer settings section
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerQuickAnswer : BaseSettingsSectionController
{
    /// <summary>
    /// Root view under which the section's controls are looked up.
    /// </summary>
    private readonly View _root;
    private readonly Fragment _fragment;

    private EditText etQAPhone;
    private CheckBox cbQAMessagePosSend;
    private EditText etQAMessagePos;
    private CheckBox cbQAMessageNegSend;
    private EditText etQAMessageNeg;

    /// <summary>
    /// A null root or fragment throws ArgumentNullException, and the base Init is called only after
    /// both fields are set.
    /// </summary>
    public SettingsSectionControllerQuickAnswer(View root, Fragment fragment)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));

        Init();
    }

    public override void InitUIElements()
    {
        // The ??= keeps views that were already found, so repeated calls don't search the view
        // tree again.
        etQAPhone ??= _root.FindRequiredViewById<EditText>(Resource.Id.et_qa_phone);
        cbQAMessagePosSend ??= _root.FindRequiredViewById<CheckBox>(Resource.Id.cb_answr_pos_send);
        etQAMessagePos ??= _root.FindRequiredViewById<EditText>(Resource.Id.et_qa_message_pos);
        cbQAMessageNegSend ??= _root.FindRequiredViewById<CheckBox>(Resource.Id.cb_answr_neg_send);
        etQAMessageNeg ??= _root.FindRequiredViewById<EditText>(Resource.Id.et_qa_message_neg);
    }

    public override void LoadDataForSection()
    {
        LoadQuickAnswerSection();
    }

    public override void RegisterListeners()
    {
        // Returns early when listeners are already registered, so handlers are not attached twice
        // and each edit is stored once.
        if (ListenersRegistered) return;

        etQAPhone.AfterTextChanged += (v, args) =>
        {
            var text = Guard.GetRequiredValueOfType<IEditable>(args.Editable);
            _preferences.SetValue("qa_phone", text.ToString());
        };

        // Each toggle is saved immediately. Only turning the box on records an analytics event;
        // turning it off records nothing.
        cbQAMessagePosSend.CheckedChange += (v, arg) =>
        {
            _preferences.SetValue("qa_message_pos_send", arg.IsChecked);
            if (arg.IsChecked)
            {
                _analytics.TrackEvent("TurnOnSendPosQa", "AppMetadata", null, LogPriority.Info);
            }
        };

        cbQAMessageNegSend.CheckedChange += (v, arg) =>
        {
            _preferences.SetValue("qa_message_neg_send", arg.IsChecked);
            if (arg.IsChecked)
            {
                _analytics.TrackEvent("TurnOnSendNegQa", "AppMetadata", null, LogPriority.Info);
            }
        };

        etQAMessagePos.AfterTextChanged += (v, args) =>
        {
            var text = Guard.GetRequiredValueOfType<IEditable>(args.Editable);
            _preferences.SetValue("qa_message_pos", text.ToString());
        };

        etQAMessageNeg.AfterTextChanged += (v, args) =>
        {
            var text = Guard.GetRequiredValueOfType<IEditable>(args.Editable);
            _preferences.SetValue("qa_message_neg", text.ToString());
        };
    }

    private void LoadQuickAnswerSection()
    {
        var qaPhone = _preferences.GetValue<string>("qa_phone", string.Empty);
        var qaMessagePos = _preferences.GetValue<string>("qa_message_pos", string.Empty);
        var qaMessageNeg = _preferences.GetValue<string>("qa_message_neg", string.Empty);

        // If listeners are already attached, setting Text fires AfterTextChanged, which stores the
        // same value again.
        etQAPhone.Text = qaPhone;
        etQAPhone.PostInvalidate();

        etQAMessagePos.Text = qaMessagePos;
        etQAMessagePos.PostInvalidate();

        etQAMessageNeg.Text = qaMessageNeg;
        etQAMessageNeg.PostInvalidate();

        // With no stored flag, sending defaults to on only when both the phone and the matching
        // message are non-empty. For example, phone "5" with an empty positive message gives
        // false. If the CheckedChange handlers are attached, setting Checked can save this default
        // and, when it is true, log the analytics event.
        cbQAMessagePosSend.Checked = _preferences.GetValue<bool>("qa_message_pos_send", qaPhone.Length > 0 && qaMessagePos.Length > 0);
        cbQAMessageNegSend.Checked = _preferences.GetValue<bool>("qa_message_neg_send", qaPhone.Length > 0 && qaMessageNeg.Length > 0);
    }
}
