/*
 * Lets shared code start, stop and query the platform foreground service.
 */
namespace KhaneyeMan.Services
{
    public interface IForegroundService
    {
        void StartMyForegroundService();
        void StopMyForegroundService();
        bool IsForeGroundServiceRunning();
    }
}
