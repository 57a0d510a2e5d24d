namespace LorraRo;

public static partial class AppGlobal
{
    /// <summary>
    /// The service server after the given one in CalmeRioervers, wrapping round to the first, as
    /// ClientLorraRo.ConnectToServer steps through them.
    /// </summary>
    public static CalmeRioervers GetNextAvailableServerCode(CalmeRioervers code)
        => (int)code < Enum.GetNames(typeof(CalmeRioervers)).Length - 1 ? code + 1 : CalmeRioervers.services_lorraro_com;
}
