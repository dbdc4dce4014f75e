/*
 * Typed wrapper over the SharedPreferences file named "<package>_preferences". Writes pick a
 * putter from the runtime type of the value, and reads pick a getter from the requested type. A
 * value must therefore be read back as the type it was written with. Edits are committed with
 * Apply, and batch writes share one editor.
 */
using System.Globalization;
using Android.Content;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Implementations
{
	// SharedPreferences have no double: doubles are kept as invariant strings.
	[AutoInjectable<IPreferenceStore>(Lifetime = ServiceLifetime.Singleton)]
	public class PreferenceStore : IPreferenceStore
	{
		private readonly ISharedPreferences _prefs;

		public PreferenceStore(Context context)
		{
			_prefs = context.GetSharedPreferences($"{context.PackageName}_preferences", FileCreationMode.Private)!;
		}

		public void ClearValues(params string[] keys)
		{
			var editor = _prefs.Edit()!;
			foreach (var key in keys)
				editor.Remove(key);
			editor.Apply();
		}

		// A value stored with another type throws InvalidCastException, as Android's typed getters do.
		public TResult GetValue<TResult>(string key, TResult defVal = default!)
		{
			// A missing key returns defVal before any typed getter runs, so the getters' own
			// fallbacks below are never returned.
			if (!_prefs.Contains(key))
				return defVal;

			// Nullable targets such as int? use the same getter as int.
			var type = Nullable.GetUnderlyingType(typeof(TResult)) ?? typeof(TResult);
			object? value = type switch
			{
				_ when type == typeof(bool) => _prefs.GetBoolean(key, false),
				_ when type == typeof(int) => _prefs.GetInt(key, 0),
				_ when type == typeof(long) => _prefs.GetLong(key, 0),
				_ when type == typeof(float) => _prefs.GetFloat(key, 0),
				_ when type == typeof(double) => double.Parse(_prefs.GetString(key, null)!, CultureInfo.InvariantCulture),
				_ => _prefs.GetString(key, null),
			};
			return (TResult)value!;
		}

		public void SetValue(string key, object value)
		{
			var editor = _prefs.Edit()!;
			Put(editor, key, value);
			editor.Apply();
		}

		public void SetValues(Dictionary<string, object> values)
		{
			var editor = _prefs.Edit()!;
			foreach (var (key, value) in values)
				Put(editor, key, value);
			editor.Apply();
		}

		private static void Put(ISharedPreferencesEditor editor, string key, object value)
		{
			switch (value)
			{
				case bool b: editor.PutBoolean(key, b); break;
				case int i: editor.PutInt(key, i); break;
				case long l: editor.PutLong(key, l); break;
				case float f: editor.PutFloat(key, f); break;
				// The round-trip format keeps every digit and ignores the device locale, so 0.1 is
				// stored as "0.1" and parses back to the same double.
				case double d: editor.PutString(key, d.ToString("R", CultureInfo.InvariantCulture)); break;
				default: editor.PutString(key, Convert.ToString(value, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}
