namespace JetBrains.PsiFeatures.VisualStudio.Core.DebuggerFeatures
{
  /// <summary>
  /// Settings key of the Predictive Debugger; both entries are off by default.
  /// </summary>
  public class PredictiveDebuggerSettings
  {
    /// <summary>
    /// Show predicted values (beta).
    /// </summary>
    public bool PredictiveDebuggerEnabled;

    /// <summary>
    /// Start the predictive debugger automatically.
    /// </summary>
    public bool PredictiveDebuggerRunAutomatically;
  }
}
