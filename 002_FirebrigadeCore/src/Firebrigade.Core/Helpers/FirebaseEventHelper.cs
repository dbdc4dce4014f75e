/*
 * Fixed event name and category strings used for analytics tracking. They are grouped into alarm
 * events, app metadata, QA toggles, setting on/off switches and category or ringtone changes.
 * Renaming a constant keeps the text that is sent, but changing a value changes what is recorded.
 * Most values equal their constant names; the exceptions are noted below.
 */
namespace Firebrigade.Core.Helpers;

public static class FirebaseEventHelper
{
    /// <summary>
    /// The value drops the Event prefix that the constant name carries.
    /// </summary>
    public const string EventTrackAppResources = "TrackAppResources";

    /// <summary>
    /// The sent text is AlarmSource, not the constant's name.
    /// </summary>
    public const string AlarmDetectedEvent = "AlarmSource";
    public const string AlarmEventName = "Alarm";
    /// <summary>
    /// Lowercase category text, distinct from the capitalized AlarmEventName.
    /// </summary>
    public const string AlarmEventCategory = "alarm";

    public const string EventMetadataCategory = "AppMetadata";
    public const string EventSetClientEmail = "SetClientEmail";
    public const string EventSetAppStartFilter = "SetAppStartFilter";
    public const string EventSetAppContainsFilter = "SetAppContainsFilter";

    #region BlockPosQa

    /// <summary>
    /// The two QA toggles, one positive and one negative.
    /// </summary>
    public const string EventTurnOnSendPosQa = "TurnOnSendPosQa";
    public const string EventTurnOnSendNegQa = "TurnOnSendNegQa";

    #endregion BlockPosQa

    #region BlockTurnOnEvents

    /// <summary>
    /// Turn-on events. Each value repeats its constant name, including the Event prefix.
    /// </summary>
    public const string EventTurnOnSilentMode = "EventTurnOnSilentMode";
    public const string EventTurnOnVibrations = "EventTurnOnVibrations";
    public const string EventTurnOnSound = "EventTurnOnSound";
    public const string EventTurnOnFlash = "EventTurnOnFlash";
    public const string EventTurnOnPhoneSoundeValue = "EventTurnOnPhoneSoundeValue";
    public const string EventTurnOnCustomAlarmMode = "EventTurnOnCustomAlarmMode";

    #endregion BlockTurnOnEvents

    #region BlockTurnOffEvents

    /// <summary>
    /// Turn-off events, listed in the same order as the matching turn-on events above.
    /// </summary>
    public const string EventTurnOffSilentMode = "EventTurnOffSilentMode";
    public const string EventTurnOffVibrations = "EventTurnOffVibrations";
    public const string EventTurnOffSound = "EventTurnOffSound";
    public const string EventTurnOffFlash = "EventTurnOffFlash";
    public const string EventTurnOffPhoneSoundeValue = "EventTurnOffPhoneSoundeValue";
    public const string EventTurnOffCustomAlarmMode = "EventTurnOffCustomAlarmMode";

    #endregion BlockTurnOffEvents

    public const string EventCreateNewIncidenCategory = "EventCreateNewIncidenCategory";
    public const string EventEditIncidenCategory = "EventEditIncidenCategory";
    public const string EventChangeRingTone = "EventChangeRingTone";
}
