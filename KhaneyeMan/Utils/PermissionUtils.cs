using System.Threading.Tasks;
using Xamarin.Essentials;

namespace KhaneyeMan.Utils
{
    public static class PermissionUtils
    {
        /// <summary>
        /// Checks the permission and requests it when it is not granted; returns the status.
        /// </summary>
        public static async Task<PermissionStatus> CheckPermissions<TPermission>()
            where TPermission : Permissions.BasePermission, new()
        {
            try
            {
                var status = await Permissions.CheckStatusAsync<TPermission>();
                if (status != PermissionStatus.Granted)
                    status = await Permissions.RequestAsync<TPermission>();
                return status;
            }
            catch (NotImplementedInReferenceAssemblyException)
            {
                // Essentials has no permission API off the phone.
                return PermissionStatus.Unknown;
            }
        }
    }
}
