// Stand-in for Visual Studio's environment (its version and installed products) and its command
// target, in which only the Copilot toggle command is known.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using JetBrains.Platform.VisualStudio.SinceVs14.Shell;
using JetBrains.Util.DevEnv;
using JetBrains.VsIntegration.Shell.Actions.Revised;

namespace VisualStudio.Stubs
{
  /// <summary>
  /// Reports version 17.14 and the given products; only the Copilot toggle command runs, flipping a
  /// stored setting that reads as on when unset.
  /// </summary>
  public class VsEnvironment : IVsEnvironmentInformation
  {
    public VsEnvironment(params string[] installedProductNames) => InstalledProductNames = installedProductNames;

    public Version VsVersion4 { get; } = new(17, 14, 0, 0);
    public IEnumerable<string> InstalledProductNames { get; }
  }

  public class VsCommandExecuter : IVsOleCommandTargetExecuter
  {
    public static readonly CommandID CopilotToggleCommand = new(new Guid("04F922B4-B0A6-4A29-B759-50149B4C1EA0"), 4131);
    private const string CopilotEnabledSetting = "GitHub.Copilot.IsGloballyEnabled";
    private readonly VsSettingsManagerSinceVs14 mySettings;

    public VsCommandExecuter(VsSettingsManagerSinceVs14 settings) => mySettings = settings;

    public List<CommandID> Executed { get; } = new();

    public void ExecuteCommand(CommandID command)
    {
      if (!command.Equals(CopilotToggleCommand)) throw new NotSupportedException($"Unknown command {command}.");
      Executed.Add(command);
      mySettings.SetValue(CopilotEnabledSetting, !mySettings.GetValueOrDefault(CopilotEnabledSetting, true));
    }
  }
}
