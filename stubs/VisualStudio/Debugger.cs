// Stand-in for Visual Studio's debugger launch service and app-container deploy service: they record
// what they are given; the host says which process id the launched target gets, or which HRESULT fails it.
using System;
using System.Runtime.InteropServices;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.UnitTesting.Uwp;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudio.Stubs
{
  /// <summary>
  /// Records only the first launch target and copies its engine guids out of native memory, then
  /// calls the completion callback before returning: with the set HRESULT and no process when that
  /// value is negative, otherwise with one process whose id is TargetProcessId. The deploy service
  /// completes at once and always succeeds, with the target name as the address, and its other
  /// members throw NotSupportedException.
  /// </summary>
  public class VsDebuggerLaunchService : Vs17UwpDebuggerService.IVsDebuggerLaunchAsync
  {
    public uint TargetProcessId { get; set; }
    public int FailureHResult { get; set; }
    public VsDebugTargetInfo4? Target { get; set; }
    public Guid[] Engines { get; private set; }

    void Vs17UwpDebuggerService.IVsDebuggerLaunchAsync.LaunchDebugTargetsAsync(uint debugTargetCount, VsDebugTargetInfo4[] debugTargetArray,
      Vs17UwpDebuggerService.IVsDebuggerLaunchCompletionCallback completionCallback)
    {
      var target = debugTargetArray[0];
      Target = target;
      Engines = new Guid[target.dwDebugEngineCount];
      for (var i = 0; i < Engines.Length; i++)
        Engines[i] = Marshal.PtrToStructure<Guid>(target.pDebugEngines + i * Marshal.SizeOf<Guid>());

      if (FailureHResult < 0)
        completionCallback.OnComplete(FailureHResult, 0, new VsDebugTargetProcessInfo[0]);
      else
        completionCallback.OnComplete(0, 1, new[] { new VsDebugTargetProcessInfo { dwProcessId = TargetProcessId } });
    }
  }

  /// <summary>
  /// Deploys to the named device, whose address is its name.
  /// </summary>
  public class VsAppContainerDeployService : IVsAppContainerBootstrapper, IVsAppContainerBootstrapper4
  {
    public string UsedInterface { get; private set; }
    public BootstrapMode? UsedMode { get; private set; }

    IVsTask IVsAppContainerBootstrapper.BootstrapForDebuggingAsync(string project, string target, string recipe,
      IVsAppContainerBootstrapperLogger logger)
    {
      UsedInterface = nameof(IVsAppContainerBootstrapper);
      return new CompletedVsTask(new Result(target));
    }

    IVsTask IVsAppContainerBootstrapper4.BootstrapForDebuggingAsync(string project, string target, BootstrapMode mode,
      string recipe, IVsAppContainerBootstrapperLogger logger)
    {
      UsedInterface = nameof(IVsAppContainerBootstrapper4);
      UsedMode = mode;
      return new CompletedVsTask(new Result(target));
    }

    uint IVsAppContainerBootstrapper.AdviseAppContainerBootstrapperEvents(IVsAppContainerBootstrapperEvents sink) => throw new NotSupportedException();
    void IVsAppContainerBootstrapper.UnadviseAppContainerBootstrapperEvents(uint cookie) => throw new NotSupportedException();
    IVsTask IVsAppContainerBootstrapper.BootstrapAsync(string a, string b, int c, string[] d, IVsAppContainerBootstrapperLogger e) => throw new NotSupportedException();
    uint IVsAppContainerBootstrapper4.AdviseAppContainerBootstrapperEvents(IVsAppContainerBootstrapperEvents sink) => throw new NotSupportedException();
    void IVsAppContainerBootstrapper4.UnadviseAppContainerBootstrapperEvents(uint cookie) => throw new NotSupportedException();
    IVsTask IVsAppContainerBootstrapper4.BootstrapAsync(string a, string b, BootstrapMode c, int d, VsBootstrapperPackageInfo[] e, int f,
      VsBootstrapperPackageInfo[] g, IVsAppContainerBootstrapperLogger h) => throw new NotSupportedException();
    IVsTask IVsAppContainerBootstrapper4.BootstrapForDiagnosticsAsync(string a, string b, BootstrapMode c, int d, string[] e,
      IVsAppContainerBootstrapperLogger f) => throw new NotSupportedException();

    private class Result : IVsAppContainerBootstrapperResult
    {
      public Result(string address) => Address = address;

      public bool Succeeded => true;
      public string Address { get; }
    }

    private class CompletedVsTask : IVsTask
    {
      private readonly object myResult;

      public CompletedVsTask(object result) => myResult = result;

      public object GetResult() => myResult;
      public bool IsCompleted => true;
      public bool IsFaulted => false;
      public bool IsCanceled => false;
      public IVsTask ContinueWith(uint context, IVsTaskBody body) => throw new NotSupportedException();
      public IVsTask ContinueWithEx(uint context, uint options, IVsTaskBody body, object state) => throw new NotSupportedException();
      public void Start() => throw new NotSupportedException();
      public void Cancel() => throw new NotSupportedException();
      public void AbortIfCanceled() => throw new NotSupportedException();
      public void Wait() => throw new NotSupportedException();
      public bool WaitEx(int milliseconds, uint options) => throw new NotSupportedException();
      public object AsyncState => throw new NotSupportedException();
      public string Description { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    }
  }
}
