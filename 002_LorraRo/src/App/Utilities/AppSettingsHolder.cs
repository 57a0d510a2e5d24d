/*
 * Holds the app's LorraRo.Models.AppSettings in one static field, null until something assigns it.
 */
namespace App.Utilities
{
    sealed internal class AppSettingsHolder
    {
#pragma warning disable CS8618, CS8601, CS8625, CS8632, CS8602, CS8604, CS8600
        internal static LorraRo.Models.AppSettings Settings;
#pragma warning restore CS8600,CS8625,CS8632,CS8601,CS8618, CS8602, CS8604
    }
}
