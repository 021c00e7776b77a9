/*
 * Launches the debugger for a UWP app through an asynchronous VS debugger launch COM interface.
 * The launcher is a shell component and declares IHideImplementation over the Vs15 launcher. The
 * service fills a VsDebugTargetInfo4 from the engine GUIDs, then sets it up for a local app
 * package launch, or, when a target device id is given, for a remote launch whose address comes
 * from an app container bootstrapper. The engine GUIDs are copied to unmanaged memory, which is
 * held until the launch finishes and then freed. The result arrives through a completion callback
 * that completes a task with the first process id or with the failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Parts;
using JetBrains.PsiFeatures.VisualStudio.SinceVs15.UnitTesting.Uwp;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.UnitTesting.Uwp
{
  [ShellComponent(Instantiation.DemandAnyThreadSafe)]
  internal class Vs17UwpDebuggerLauncher : VsUwpDebuggerLauncher<Vs17UwpDebuggerService>,
    IHideImplementation<Vs15UwpDebuggerLauncher>
  {
  }
  
  internal class Vs17UwpDebuggerService : IVsUwpDebuggerService
  {
    /// <summary>
    /// The interop's launch operation and flags, as the plain numbers that the debug target info
    /// structure holds.
    /// </summary>
    private const uint AppPackageDebugLaunchOperation = (uint)_DEBUG_LAUNCH_OPERATION4.DLO_AppPackageDebug;
    private const uint StopDebuggingOnEndFlag = (uint)__VSDBGLAUNCHFLAGS.DBGLAUNCH_StopDebuggingOnEnd;
    private const uint MergeEnvFlag = (uint)__VSDBGLAUNCHFLAGS2.DBGLAUNCH_MergeEnv;

    [NotNull] private readonly ILogger myLogger;
    [NotNull] private readonly IVsDebuggerLaunchAsync myVsDebugger;

    public Vs17UwpDebuggerService()
    {
      myLogger = Logger.GetLogger<Vs17UwpDebuggerService>();
      myVsDebugger = (IVsDebuggerLaunchAsync)ServiceProvider.GlobalProvider.GetService(typeof(IVsDebuggerLaunchAsync));
    }

    public async Task<int> LaunchDebuggerForUWPAppAsync(Guid[] debuggerGuids, string filePath, string packageFullName,
                                                        string arguments, string workingDirectory,
                                                        string appUserModelId, string targetDeviceId, string projectName,
                                                        string recipeFile, CancellationToken cancellationToken)
    {
      // The service lookups and COM debugger calls that follow run after switching to the VS main
      // thread.
      await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();

      // Starts as zero, so the finally block has a valid value to free even if an early step
      // throws; FreeHGlobal does nothing for IntPtr.Zero.
      var engines = IntPtr.Zero;
      try
      {
        // The unmanaged pointer is written to engines before engineGuids[0] is read, so the
        // finally block still frees it if an empty array makes that read throw.
        var debugTargetInfo = GetDebugTargetInfo(debuggerGuids, out engines);

        debugTargetInfo.bstrExe = filePath;
        debugTargetInfo.dlo = AppPackageDebugLaunchOperation;
        debugTargetInfo.pStartupInfo = IntPtr.Zero;
        debugTargetInfo.fSendToOutputWindow = false;

        if (string.IsNullOrEmpty(targetDeviceId))
        {
          debugTargetInfo.bstrArg = arguments;
          debugTargetInfo.bstrCurDir = workingDirectory;
          debugTargetInfo.bstrEnv = null;
          debugTargetInfo.AppPackageLaunchInfo.PackageMoniker = packageFullName;
          debugTargetInfo.AppPackageLaunchInfo.AppUserModelID = appUserModelId;
          // Local launch keeps any flags already set and adds the stop-debugging-on-end flag.
          debugTargetInfo.LaunchFlags |= StopDebuggingOnEndFlag;
        }
        else
        {
          // The text before the first underscore in the package full name must parse as a GUID.
          // Otherwise the method returns -1 and no debugger is started.
          if (!Guid.TryParse(packageFullName.Split('_')[0], out var packageFamilyId))
            return -1;
          // Guid's default string form has no braces, so they are added around it before appending
          // /_default.
          debugTargetInfo.bstrArg = "{" + packageFamilyId + "}/_default";
          debugTargetInfo.bstrCurDir = "\\";
          debugTargetInfo.guidPortSupplier = VSConstants.DebugPortSupplierGuids.NoAuth_guid;
          // A native-only engine in the list switches both native code flags in the environment
          // block to 1.
          debugTargetInfo.bstrEnv =
            GetRemoteDebugTargetEnvString(debuggerGuids.Contains(VSConstants.DebugEnginesGuids.NativeOnly_guid));
          debugTargetInfo.AppPackageLaunchInfo.PackageMoniker = packageFullName;
          debugTargetInfo.AppPackageLaunchInfo.AppUserModelID = appUserModelId;
          debugTargetInfo.AppPackageLaunchInfo.AppPlatform = VsAppPackagePlatform.APPPLAT_WindowsAppx;
          // This blocks until the bootstrapper yields the deploy address. The logger passed here
          // discards its messages.
          debugTargetInfo.bstrRemoteMachine = GetRemoteDeployEndPoint(projectName,
            targetDeviceId,
            recipeFile,
            new BootstrapperLogger());

          // Plain assignment replaces any earlier flags, then the stop-debugging-on-end flag is
          // added, giving 128 | 32 = 160.
          debugTargetInfo.LaunchFlags = MergeEnvFlag;
          debugTargetInfo.LaunchFlags |= StopDebuggingOnEndFlag;
        }

        // The launch is awaited inside the try, so the engine memory is freed only after the
        // callback has completed or the launch has failed.
        return await LaunchDebuggerAsync(debugTargetInfo, cancellationToken);
      }
      finally
      {
        Marshal.FreeHGlobal(engines);
      }
    }

    private async Task<int> LaunchDebuggerAsync(VsDebugTargetInfo4 vsDebugTargetInfo, CancellationToken cancellationToken)
    {
      // Cancellation is checked only here. The token is not passed on to the launch or to the wait
      // for the callback.
      cancellationToken.ThrowIfCancellationRequested();

      // The launch call and the wait for its callback both run inside CatchAsync, so a failure
      // reported through the callback is caught there too.
      return await myLogger.CatchAsync<int>(async () =>
      {
        myLogger.Verbose("LaunchDebugStart");
        myLogger.Verbose(DumpDebugInformation(vsDebugTargetInfo));

        var callback = new DebuggerLaunchCompletionCallback();
        // One target is launched. The call returns before the launch completes, and the process id
        // comes from the callback's task.
        myVsDebugger.LaunchDebugTargetsAsync(1, new[] { vsDebugTargetInfo }, callback);
        var processId = await callback.Task;
        
        myLogger.Verbose("LaunchDebugEnd");

        return processId;
      });
    }

    /// <summary>
    /// Builds a multi-line log text of the main target fields. From the app package info, only the
    /// package moniker is shown.
    /// </summary>
    private static string DumpDebugInformation(VsDebugTargetInfo4 vsDebugTargetInfo)
    {
      var sb = new StringBuilder();
      sb.AppendFormat(".     Launched process         : {0}\n", vsDebugTargetInfo.bstrExe);
      sb.AppendFormat(".     Arguments                : {0}\n", vsDebugTargetInfo.bstrArg);
      sb.AppendFormat(".     Current directory        : {0}\n", vsDebugTargetInfo.bstrCurDir);
      sb.AppendFormat(".     Environment variables    : {0}\n", vsDebugTargetInfo.bstrEnv);
      sb.AppendFormat(".     Launch Debug Engine GUID : {0}\n", vsDebugTargetInfo.guidLaunchDebugEngine);
      sb.AppendFormat(".     Other options            : {0}\n", vsDebugTargetInfo.bstrOptions);
      sb.AppendFormat(".     AppPackageLaunchInfo     : {0}", vsDebugTargetInfo.AppPackageLaunchInfo.PackageMoniker);
      return sb.ToString();
    }

    /// <summary>
    /// Builds a NUL-separated environment block. For example, isNative false gives
    /// DebugNativeCodeUI=0, DebugNativeCodeAgent=0, ForceDehydrate=0 and EnableMDILDebug=0, each
    /// entry ending in a NUL character.
    /// </summary>
    private static string GetRemoteDebugTargetEnvString(bool isNative)
    {
      var sb = new StringBuilder();
      sb.AppendFormat("{0}={1}\0", "DebugNativeCodeUI", isNative ? 1 : 0);
      sb.AppendFormat("{0}={1}\0", "DebugNativeCodeAgent", isNative ? 1 : 0);
      sb.AppendFormat("{0}={1}\0", "ForceDehydrate", 0);
      sb.AppendFormat("{0}={1}\0", "EnableMDILDebug", 0);
      return sb.ToString();
    }

    /// <summary>
    /// A device id that is not an IP address uses the basic bootstrapper. An IP address uses the
    /// newer interface in universal bootstrap mode. Both block on GetResult and return the deploy
    /// address.
    /// </summary>
    private static string GetRemoteDeployEndPoint(
      string deployProjectUniqueName,
      string packageTargetLocation,
      string recipeFile,
      IVsAppContainerBootstrapperLogger bootstrapLogger)
    {
      if (!System.Net.IPAddress.TryParse(packageTargetLocation, out _))
      {
        var appContainerProjectDeploy = (IVsAppContainerBootstrapper)ServiceProvider.GlobalProvider.GetService(typeof(SVsAppContainerProjectDeploy));

        var bootstrapper = appContainerProjectDeploy.BootstrapForDebuggingAsync(
          deployProjectUniqueName, packageTargetLocation, recipeFile, bootstrapLogger);

        return ((IVsAppContainerBootstrapperResult)bootstrapper.GetResult()).Address;
      }
      else
      {
        var appContainerProjectDeploy = (IVsAppContainerBootstrapper4)ServiceProvider.GlobalProvider.GetService(typeof(SVsAppContainerProjectDeploy));

        var bootstrapper = appContainerProjectDeploy.BootstrapForDebuggingAsync(
          deployProjectUniqueName, packageTargetLocation,
          BootstrapMode.UniversalBootstrapMode, recipeFile, bootstrapLogger);

        return ((IVsAppContainerBootstrapperResult)bootstrapper.GetResult()).Address;
      }
    }

    private class DebuggerLaunchCompletionCallback : IVsDebuggerLaunchCompletionCallback
    {
      /// <summary>
      /// The task is completed from OnComplete, either with a process id or with an exception.
      /// </summary>
      private readonly TaskCompletionSource<int> myTcs = new();

      public void OnComplete(int hr, uint debugTargetCount, VsDebugTargetProcessInfo[] processInfoArray)
      {
        try
        {
          // A failing HRESULT throws, and the catch turns it into a faulted task. A null or empty
          // process array also faults the task, through the index read.
          ErrorHandler.ThrowOnFailure(hr);
          // Only the first target's process id is returned, whatever debugTargetCount reports.
          myTcs.SetResult((int)processInfoArray[0].dwProcessId);
        }
        catch (Exception e)
        {
          myTcs.SetException(e);
        }
      }

      internal Task<int> Task => myTcs.Task;
    }

    /// <summary>
    /// Accepts bootstrapper messages and discards them.
    /// </summary>
    private class BootstrapperLogger : IVsAppContainerBootstrapperLogger
    {
      public void OutputMessage(string message)
      {
      }
    }

    /// <summary>
    /// The interface is declared by its COM interface id, so the service object can be cast to it.
    /// Launch results come back through IVsDebuggerLaunchCompletionCallback.
    /// </summary>
    [ComImport]
    [Guid("62166866-2F12-4324-A9A6-48B2081053D1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsDebuggerLaunchAsync
    {
      void LaunchDebugTargetsAsync(
        [In] uint debugTargetCount,
        [In] [MarshalAs(UnmanagedType.LPArray)]
        VsDebugTargetInfo4[] debugTargetArray,
        [In] [MarshalAs(UnmanagedType.Interface)]
        IVsDebuggerLaunchCompletionCallback completionCallback);
    }

    [ComImport]
    [Guid("5FD08946-C8AE-444C-9DB1-2807629AD9F5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVsDebuggerLaunchCompletionCallback
    {
      /// <summary>
      /// SizeParamIndex = 1 tells the marshaler to take the array length from debugTargetCount.
      /// </summary>
      void OnComplete(
        [In] [MarshalAs(UnmanagedType.Error)] int hr,
        [In] uint debugTargetCount,
        [In] [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)]
        VsDebugTargetProcessInfo[] processInfoArray);
    }

    /// <summary>
    /// Uses the first GUID as the launch engine and lists all of them as debug engines. The caller
    /// owns enginesPtr and must release it with Marshal.FreeHGlobal.
    /// </summary>
    internal static VsDebugTargetInfo4 GetDebugTargetInfo(Guid[] engineGuids, out IntPtr enginesPtr)
    {
      enginesPtr = MarshalDebugEngines(engineGuids);
      return new VsDebugTargetInfo4()
      {
        dwDebugEngineCount = (uint)engineGuids.Length,
        pDebugEngines = enginesPtr,
        guidLaunchDebugEngine = engineGuids[0],
      };
    }

    /// <summary>
    /// Packs the GUIDs end to end in one unmanaged block. For example, three engines at 16 bytes
    /// each give a 48-byte block, with engine i at offset i*16.
    /// </summary>
    private static IntPtr MarshalDebugEngines(Guid[] debugEngines)
    {
      int nGuidSize = Marshal.SizeOf(typeof(Guid));
      int nTotalSize = debugEngines.Length * nGuidSize;
      byte[] rguids = new byte[nTotalSize];
      for (int i = 0; i < debugEngines.Length; i++)
      {
        byte[] bytes = debugEngines[i].ToByteArray();
        bytes.CopyTo(rguids, i * nGuidSize);
      }

      IntPtr pTemp = Marshal.AllocHGlobal(nTotalSize);
      Marshal.Copy(rguids, 0, pTemp, nTotalSize);
      return pTemp;
    }
  }
}
