/*
 * Key-value settings access: typed reads with a default, boxed writes, bulk writes, and clearing
 * several keys at once.
 */
namespace Firebrigade.Core.Interfaces;

public interface IPreferenceStore
{
    void ClearValues(params string[] keys);

    TResult GetValue<TResult>(string key, TResult defVal = default!);

    void SetValue(string key, object value);

    void SetValues(Dictionary<string, object> values);
}
