using FirebrigadeSMS.Models;

namespace FirebrigadeSMS.Interfaces;

/// <summary>
/// Сервис работы с геолокацией и расстоянием до точки контроля.
/// </summary>
public interface ILocationService
{
    /// <summary>
    /// Получает текущую геолокацию и метаданные расстояния.
    /// </summary>
    Task<LocationMetadata> GetCurrentLocationInfoAsync();

    /// <summary>
    /// Запускает периодический фоновый контроль расстояния для активной тревоги.
    /// </summary>
    /// <param name="tryStopActiveAlarm">
    /// Опциональная проверка актуальности тревоги.
    /// </param>
    Task StartPeriodicDistanceCheckAsync(long alertRecordId, Func<bool>? tryStopActiveAlarm = null);

    /// <summary>
    /// Останавливает периодическую проверку расстояния.
    /// </summary>
    void StopPeriodicDistanceCheck();
}
