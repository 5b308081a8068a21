/*
 * Declares a permissions cache that loads entries through a factory, resets keys and subscribes to
 * notifications.
 */
using System;
using System.Threading.Tasks;

namespace AI.Enterprise.Security.Caching
{
    public interface IPermissionsCacheManager
    {
        Task<T?> GetCachedAsync<T>(string key, Func<Task<T?>> getEntries);

        Task ResetCachedAsync(params string[] keys);

        Task SubscribeToNotificationsAsync();
    }
}
