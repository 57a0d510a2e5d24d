/*
 * The service that gives the device ID, implemented by DeviceServices and registered as a
 * singleton in MauiProgram.
 */
namespace LorraRo
{
    public interface IDeviceServices
    {
        string GetDeviceID();
    }
}
