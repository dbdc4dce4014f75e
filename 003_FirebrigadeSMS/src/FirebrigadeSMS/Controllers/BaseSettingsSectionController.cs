/*
 * Provides the shared setup for a settings section: Init takes the analytics and preference
 * services from the app's container scope, then has the subclass build its UI, load its data and
 * attach its listeners, in that order.
 */
using Android.Content;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Extensions;
using System.Runtime.Versioning;
using AndroidX.Fragment.App;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.App.Android.Controllers;

[SupportedOSPlatform("android28.0")]
public abstract class BaseSettingsSectionController : Interfaces.ISettingsSectionController
{
    protected IAnalytics _analytics;
    protected IPreferenceStore _preferences;

    public abstract void InitUIElements();
    public abstract void LoadDataForSection();
    public abstract void RegisterListeners();

    protected bool Initializing { get; private set; }
    protected bool ListenersRegistered { get; private set; }

    public void Init()
    {
        // Initializing is true while the subclass steps run, so subclass code can check it to tell
        // setup-time value changes from later user edits.
        Initializing = true;

        // Get required services
        var sp = App.ContainerScope!.ServiceProvider;
        // Both services are resolved before the abstract steps run, so subclasses can use
        // _analytics and _preferences inside them.
        _analytics = sp.GetRequiredService<IAnalytics>();
        _preferences = sp.GetRequiredService<IPreferenceStore>();

        InitUIElements();
        LoadDataForSection();
        RegisterListeners();
        // ListenersRegistered becomes true only after RegisterListeners has returned.
        ListenersRegistered = true;
        Initializing = false;
    }
}
