namespace LorraRo;

internal static class FuncExtensions
{
    /// <summary>
    /// Runs the check on a worker thread and gives its answer as a number: 1 for true, 0 for false.
    /// </summary>
    internal static async Task<int> DebugExAsync(this Func<bool> check)
    {
        return await Task.Run(check) ? 1 : 0;
    }
}
