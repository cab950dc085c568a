/*
 * Exposes the shared camera manager singleton, and shuts it down by asynchronously disposing that
 * same instance.
 */
using System.Threading.Tasks;
using CaptureEngine.CameraManagement;

namespace CaptureEngine.Contract
{
    public static class EntryPoint
    {
        public static ICameraManager GetCameraManager() => CameraManager.Instance;

        public static Task Terminate() => CameraManager.Instance.DisposeAsync();
    }
}
