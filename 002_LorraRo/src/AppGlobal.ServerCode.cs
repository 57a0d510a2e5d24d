namespace LorraRo;

public static partial class AppGlobal
{
    /// <summary>
    /// The service server after the given one in ServiceServers, wrapping round to the first, as
    /// ClientLorraRo.ConnectToServer steps through them.
    /// </summary>
    public static ServiceServers GetNextAvailableServerCode(ServiceServers code)
        => (int)code < Enum.GetNames(typeof(ServiceServers)).Length - 1 ? code + 1 : ServiceServers.services_lorraro_com;
}
