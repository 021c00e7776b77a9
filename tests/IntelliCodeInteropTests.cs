/*
 * Checks the two switches of VsIntelliCodeFrontendInterop17. Turning DisableWholeLineCompletions
 * or DisableGitHubCopilot on switches that feature off, and turning it off again restores the
 * feature only when the interop switched it off and it is still off. Copilot is switched through
 * the stub executer, whose Executed list counts the toggles, and only when a Copilot product is
 * installed.
 */
using JetBrains.Lifetimes;
using JetBrains.Platform.VisualStudio.SinceVs14.Shell;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.IntelliCode;
using JetBrains.Rd.Base;
using JetBrains.Util.Logging;
using JetBrains.VsIntegration.Interop;
using Microsoft.VisualStudio.IntelliCode.Core.Settings;
using VisualStudio.Stubs;
using Xunit;

public class IntelliCodeInteropTests
{
  private const string CopilotEnabled = "GitHub.Copilot.IsGloballyEnabled";
  private readonly VsSettingsManagerSinceVs14 mySettings = new();
  private readonly VsCommandExecuter myExecuter;

  public IntelliCodeInteropTests() => myExecuter = new VsCommandExecuter(mySettings);

  private VsIntelliCodeFrontendInterop17 CreateInterop(params string[] installedProducts) =>
    new(Lifetime.Eternal, new RdShell(), new VsEnvironment(installedProducts), myExecuter, new VsReflectionAssemblyTypesCache(),
      mySettings, Logger.GetLogger("Test"));

  /// <summary>
  /// Goes through IntelliCodeOptions.Instance, which every test shares.
  /// </summary>
  private static void SetWholeLineCompletions(bool value) => IntelliCodeOptions.Instance.SetUserValue("WholeLineCompletions", true, value, true);

  [Fact]
  public void WholeLineCompletionIsOffWhileDisabledAndRestoredOnlyIfThisClassTurnedItOff()
  {
    SetWholeLineCompletions(true);
    var interop = CreateInterop();

    interop.DisableWholeLineCompletions.Value = true;
    Assert.False(IntelliCodeOptions.Instance.WholeLineCompletions);
    interop.DisableWholeLineCompletions.Value = false;
    Assert.True(IntelliCodeOptions.Instance.WholeLineCompletions);

    // The feature is already off before disabling, so the interop did not turn it off and must
    // leave it off when re-enabled.
    SetWholeLineCompletions(false);
    interop.DisableWholeLineCompletions.Value = true;
    interop.DisableWholeLineCompletions.Value = false;
    Assert.False(IntelliCodeOptions.Instance.WholeLineCompletions);
  }

  [Fact]
  public void CopilotIsToggledOffWhileDisabledAndBackOnOnlyIfStillOff()
  {
    var interop = CreateInterop("CopilotPackage.17");
    Assert.True(interop.IsGitHubCopilotInstalled.Value);

    interop.DisableGitHubCopilot.Value = true;
    Assert.False(mySettings.GetValueOrDefault(CopilotEnabled, true));
    interop.DisableGitHubCopilot.Value = false;
    Assert.True(mySettings.GetValueOrDefault(CopilotEnabled, true));
    // Two toggles: one to turn Copilot off and one to turn it back on.
    Assert.Equal(2, myExecuter.Executed.Count);

    interop.DisableGitHubCopilot.Value = true;
    // The user turns Copilot back on while it is disabled, so re-enabling finds it on and must not
    // toggle; the count stays 3 after the toggle that disabled it.
    mySettings.SetValue(CopilotEnabled, true);
    interop.DisableGitHubCopilot.Value = false;
    Assert.Equal(3, myExecuter.Executed.Count);

    // Copilot is already off before disabling, so neither step toggles it and it stays off.
    mySettings.SetValue(CopilotEnabled, false);
    interop.DisableGitHubCopilot.Value = true;
    interop.DisableGitHubCopilot.Value = false;
    Assert.Equal(3, myExecuter.Executed.Count);
    Assert.False(mySettings.GetValueOrDefault(CopilotEnabled, true));
  }

  [Fact]
  public void CopilotThatIsNotInstalledIsLeftAlone()
  {
    var interop = CreateInterop("SomeOtherPackage");

    interop.DisableGitHubCopilot.Value = true;

    // SomeOtherPackage is not recognised as Copilot, so disabling runs no command.
    Assert.False(interop.IsGitHubCopilotInstalled.Value);
    Assert.Empty(myExecuter.Executed);
  }
}
