/*
 * Storage contract for AlarmFile items: list, fetch or delete by id, and save returning an id.
 */
using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

public interface IAlarmFilesStore
{
    IEnumerable<AlarmFile> Get();
    AlarmFile Get(long id);
    void Delete(long id);
    long Set(AlarmFile file);
}
