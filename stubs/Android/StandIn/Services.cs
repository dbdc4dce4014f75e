// Stands in for the phone's system services: one instance of each service class, as GetSystemService hands them out.
namespace AndroidStandIn
{
    public static partial class Phone
    {
        static readonly Dictionary<System.Type, object> _services = new();

        public static T Service<T>() where T : new()
        {
            lock (_services)
            {
                if (!_services.TryGetValue(typeof(T), out var service)) _services[typeof(T)] = service = new T()!;
                return (T)service;
            }
        }
    }
}
