/// <summary>
/// Info constants.
/// </summary>
static class InfoConstants
{
    #region Public Constants...
    /// <summary>
    /// 64-bit description suffix.
    /// </summary>
    public const string DESC_SUFFIX = " (64-bit)";
    /// <summary>
    /// Capture Assistant.
    /// </summary>
    public const string CAPTURE_ASST = @"Matrox® Capture Assistant";
    /// <summary>
    /// Profiler.
    /// </summary>
    public const string PROFILER = @"Matrox® Profiler";
    /// <summary>
    /// MIL Copilot.
    /// </summary>
    public const string COPILOT = @"MIL CoPilot";
    /// <summary>
    /// MIL Performance Monitor.
    /// </summary>
    public const string PERFVIEW = @"Matrox® Performance Monitor";
    /// <summary>
    /// MIL.
    /// </summary>
    public const string MIL_PRODUCT = @"Matrox® Imaging Library (MIL)";
    #endregion
};
