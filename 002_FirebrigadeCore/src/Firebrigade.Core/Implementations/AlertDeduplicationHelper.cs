using Android.OS;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	// The same SMS comes from the SMS receiver (sender's number) and the notification listener (contact's name),
	// so an alert is known by its message text, not by who sent it.
	[AutoInjectable<IAlertDeduplicationHelper>(Lifetime = ServiceLifetime.Singleton)]
	public class AlertDeduplicationHelper : IAlertDeduplicationHelper
	{
		private const int DefaultDeduplicationWindowMs = 60_000;
		private readonly Dictionary<string, long> _lastSeen = new();

		public bool ShouldTriggerAlert(string phoneNumber, string message, string source, int? deduplicationWindowMs = null)
		{
			var key = string.Join(' ', (message ?? string.Empty).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
			var now = SystemClock.ElapsedRealtime();

			lock (_lastSeen)
			{
				if (_lastSeen.TryGetValue(key, out var seenAt) && now - seenAt < (deduplicationWindowMs ?? DefaultDeduplicationWindowMs))
					return false;

				_lastSeen[key] = now;
				return true;
			}
		}
	}
}
