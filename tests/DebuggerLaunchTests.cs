/*
 * Drives Vs17UwpDebuggerLauncher against recording stubs in the shared global service provider and
 * checks the target it hands to the debugger. Each test registers fresh stubs before it creates
 * its launcher, and AddService overwrites by type, so each launcher finds its own test's stubs.
 * Launch fixes the engines, exe, arguments, directory and app id, so the tests vary only the
 * device, the package and the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.UnitTesting.Uwp;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VisualStudio.Stubs;
using Xunit;

public class DebuggerLaunchTests
{
  private const string FamilyGuid = "6f1c0d2e-7a4b-4c3d-9e8f-0a1b2c3d4e5f";
  private static readonly Guid ourManaged = new("449ec4cc-30d2-4032-9256-ee18eb41b62b");
  /// <summary>
  /// A result of 4711 shows that the launch completed through this stub.
  /// </summary>
  private readonly VsDebuggerLaunchService myDebugger = new() { TargetProcessId = 4711 };
  private readonly VsAppContainerDeployService myDeploy = new();
  private readonly Vs17UwpDebuggerLauncher myLauncher;

  public DebuggerLaunchTests()
  {
    ServiceProvider.GlobalProvider.AddService(typeof(Vs17UwpDebuggerService.IVsDebuggerLaunchAsync), myDebugger);
    ServiceProvider.GlobalProvider.AddService(typeof(SVsAppContainerProjectDeploy), myDeploy);
    myLauncher = new Vs17UwpDebuggerLauncher();
  }

  private Task<int> Launch(string device, string package, CancellationToken token = default) =>
    myLauncher.LaunchDebuggerForUWPAppAsync(new[] { ourManaged, VSConstants.DebugEnginesGuids.NativeOnly_guid }, "App.exe", package,
      "--start", "C:\\App", "App!Main", device, "App.csproj", "App.recipe", token);

  [Fact]
  public async Task ALocalLaunchReturnsTheProcessIdOfTheTarget()
  {
    // An empty device name is the local case.
    Assert.Equal(4711, await Launch("", "App_1.0_x64__id"));

    var target = myDebugger.Target.Value;
    Assert.Equal(32u, target.LaunchFlags);
    Assert.Equal(("App.exe", "--start", "C:\\App", null), (target.bstrExe, target.bstrArg, target.bstrCurDir, target.bstrEnv));
    Assert.Equal(("App_1.0_x64__id", "App!Main"), (target.AppPackageLaunchInfo.PackageMoniker, target.AppPackageLaunchInfo.AppUserModelID));
    Assert.Equal(new[] { ourManaged, VSConstants.DebugEnginesGuids.NativeOnly_guid }, myDebugger.Engines);
    Assert.Equal(ourManaged, target.guidLaunchDebugEngine);
  }

  [Theory]
  [InlineData("DeviceA", nameof(IVsAppContainerBootstrapper), null)]
  [InlineData("127.0.0.1", nameof(IVsAppContainerBootstrapper4), BootstrapMode.UniversalBootstrapMode)]
  public async Task ARemoteLaunchDeploysToTheDeviceFirst(string device, string usedInterface, BootstrapMode? usedMode)
  {
    Assert.Equal(4711, await Launch(device, FamilyGuid + "_1.0_x64__id"));

    var target = myDebugger.Target.Value;
    Assert.Equal((usedInterface, usedMode), (myDeploy.UsedInterface, myDeploy.UsedMode));
    Assert.Equal((160u, device), (target.LaunchFlags, target.bstrRemoteMachine));
    // The arguments are built from the package's leading family guid, wrapped in braces and
    // followed by /_default.
    Assert.Equal(("{" + FamilyGuid + "}/_default", "\\"), (target.bstrArg, target.bstrCurDir));
    Assert.Equal(VSConstants.DebugPortSupplierGuids.NoAuth_guid, target.guidPortSupplier);
    // The environment block is NUL-separated, so only its first entry is checked.
    Assert.StartsWith("DebugNativeCodeUI=1\0", target.bstrEnv);
  }

  [Fact]
  public async Task ARemotePackageWithoutFamilyGuidOrACancelledLaunchNeverReachesTheDebugger()
  {
    // A remote package that does not start with a family guid gives -1, while a token cancelled
    // beforehand throws instead.
    Assert.Equal(-1, await Launch("DeviceA", "App_1.0_x64__id"));
    await Assert.ThrowsAsync<OperationCanceledException>(() => Launch("", "App_1.0_x64__id", new CancellationToken(true)));

    // Neither call left a launch target in the stub.
    Assert.Null(myDebugger.Target);
  }
}
