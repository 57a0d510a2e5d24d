namespace LorraRo
{
    /// <summary>
    /// Result codes of the client's file downloads (ClientLorraRo.DownloadFileContext), on the scale
    /// of ExecutionResult: 1 is success; -33 (the file is already on the device and no forced
    /// download was asked) is also taken as success by the callers.
    /// </summary>
    public enum eStatus
    {
        outok = 1,
        outservererrorexecution = -3,
        outerror = -10,
        outfileinservernotfound = -18,
        outfilespaceerror = -21,
        outfileexistsinclienterror = -33,
        outfileinterrupted = -34,
        outconnectionerrorssl = -35,
        outconnectionerror = -36
    }
}
