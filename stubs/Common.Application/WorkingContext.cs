// Stand-in for the application framework's working context (Sage.PL.Common.Application): one instance per type, disposed with the context.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Application
{
    public class WorkingContext : IDisposable
    {
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private bool disposed;

        public T Resolve<T>(Func<T> factory)
        {
            lock (instances)
            {
                if (disposed) throw new ObjectDisposedException(nameof(WorkingContext));
                if (!instances.TryGetValue(typeof(T), out var instance))
                {
                    instances[typeof(T)] = instance = factory();
                }
                return (T)instance;
            }
        }

        public void Dispose()
        {
            object[] list;
            lock (instances)
            {
                disposed = true;
                list = instances.Values.ToArray();
                instances.Clear();
            }
            foreach (var instance in list.OfType<IDisposable>()) instance.Dispose();
        }
    }
}
