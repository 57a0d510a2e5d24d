/*
 * Reads the Android secure setting for the device ID through the application context's content
 * resolver and returns it unchanged.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Microsoft.Maui.ApplicationModel;
namespace LorraRo.Platforms;


public class DeviceServices : IDeviceServices {

    public string GetDeviceID()
    {
        string android_id = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        return android_id;
    }

}
