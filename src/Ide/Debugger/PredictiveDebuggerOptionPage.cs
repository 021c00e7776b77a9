/*
 * Adds a "Predictive Debugger" subpage under the debugger appearance options, with a header and
 * two check boxes backed by PredictiveDebuggerSettings. The "start automatically" check box is
 * enabled only while "show predicted values" is checked.
 */
using JetBrains.Annotations;
using JetBrains.Application.UI.Options;
using JetBrains.Application.UI.Options.OptionsDialog;
using JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions;
using JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions.ViewModel;
using JetBrains.Lifetimes;
using JetBrains.PsiFeatures.VisualStudio.Core.DebuggerFeatures;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.Ide.Debugger
{
  [OptionsPage(PID, "Predictive Debugger", null,
    ParentId = "DebuggerAppearance", NestingType = OptionPageNestingType.Subpage)]
  public class PredictiveDebuggerOptionPage : SimpleOptionsPage
  {
    public const string PID = "PredictiveDebugger";

    public PredictiveDebuggerOptionPage(
      Lifetime lifetime, [NotNull] OptionsSettingsSmartContext optionsSettingsSmartContext)
      : base(lifetime, optionsSettingsSmartContext)
    {
      AddHeader(Strings.PredictiveDebugger_Text);
      AddBoolOption<PredictiveDebuggerSettings, bool>(
        k => k.PredictiveDebuggerEnabled, Strings.ShowPredictedValuesBeta_Text);

      var automaticallyStart = AddBoolOption<PredictiveDebuggerSettings, bool>(
        k => k.PredictiveDebuggerRunAutomatically, Strings.StartPredictiveDebuggerAutomatically_Text);
      // Drives the IsEnabled property of the auto-start check box from PredictiveDebuggerEnabled,
      // boxing the bool to object as the binding expects. Without it, the auto-start option could
      // be edited while the feature itself is switched off.
      AddBinding(automaticallyStart, BindingStyle.IsEnabledProperty, k => k.PredictiveDebuggerEnabled, x => (object) x);
    }
  }
}
