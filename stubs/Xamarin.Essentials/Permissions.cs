// Stand-in for the Xamarin.Essentials package: permissions that the person holding the phone (the host) grants or denies.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    /// <summary>
    /// Permissions by name (the nested class name, e.g. "StorageRead"). A request for one not in
    /// <see cref="Granted"/> waits in <see cref="PendingRequest"/> until the host answers it.
    /// </summary>
    public static class Permissions
    {
        /// <summary>The names of the permissions granted.</summary>
        public static HashSet<string> Granted { get; } = new HashSet<string>();

        /// <summary>The request waiting for an answer, or null.</summary>
        public static PermissionRequest PendingRequest { get; private set; }

        /// <summary>Raised when <see cref="PendingRequest"/> changes.</summary>
        public static event Action Changed;

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(Granted.Contains(typeof(TPermission).Name) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var name = typeof(TPermission).Name;
            if (Granted.Contains(name))
            {
                return Task.FromResult(PermissionStatus.Granted);
            }
            var request = new PermissionRequest(name);
            PendingRequest = request;
            Changed?.Invoke();
            return request.Task;
        }

        internal static void Answered(PermissionRequest request, bool grant)
        {
            if (grant)
            {
                Granted.Add(request.Name);
            }
            if (PendingRequest == request)
            {
                PendingRequest = null;
            }
            Changed?.Invoke();
        }

        public abstract class BasePermission
        {
        }

        public class Photos : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }
    }

    /// <summary>A permission prompt on screen.</summary>
    public class PermissionRequest
    {
        private readonly TaskCompletionSource<PermissionStatus> _answer =
            new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PermissionRequest(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal Task<PermissionStatus> Task => _answer.Task;

        /// <summary>Grants or denies; the waiting request completes with that status.</summary>
        public void Answer(bool grant)
        {
            Permissions.Answered(this, grant);
            _answer.TrySetResult(grant ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }
}
