namespace FirebrigadeSMS.Enums;

/// <summary>
/// Numbers are explicit, so reordering members does not change any value already cast to or from
/// int.
/// </summary>
public enum AppAlarmSound
{
    /// <summary>Вращающаяся сирена (звук тревоги общего назначения)</summary>
    GeneralRotatingSiren = 0,

    /// <summary>Звуковое оповещающее устройство</summary>
    AudibleWarningDevice = 1,

    /// <summary>Комбинированная тревога</summary>
    CombinedAlarm = 2,

    /// <summary>Колокол (низкая громкость)</summary>
    BellLowVolume = 3,

    /// <summary>Вращающаяся сирена</summary>
    FireRotatingSiren = 4,

    /// <summary>Электронная сирена</summary>
    ElectronicSiren = 5,

    /// <summary>Голосовое оповещение о пожаре</summary>
    VerbalFireAlert = 6,
}
