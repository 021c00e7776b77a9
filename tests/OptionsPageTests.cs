/*
 * Builds PredictiveDebuggerOptionPage over the stub settings context and checks its header and its
 * two checkboxes. The auto-start checkbox is enabled only while predicted values are shown, and
 * its own stored value survives being disabled.
 */
using JetBrains.Application.UI.Options;
using JetBrains.Application.UI.Options.OptionsDialog.SimpleOptions.ViewModel;
using JetBrains.Lifetimes;
using JetBrains.PsiFeatures.VisualStudio.Core.DebuggerFeatures;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Ide.Debugger;
using Xunit;

public class OptionsPageTests
{
  [Fact]
  public void AutoStartIsEnabledOnlyWhilePredictedValuesAreOnAndKeepsItsValue()
  {
    var context = new OptionsSettingsSmartContext();
    var page = new PredictiveDebuggerOptionPage(Lifetime.Eternal, context);
    // Item 0 is the header, so the two checkboxes are items 1 and 2.
    var enabled = (BoolOptionViewModel<PredictiveDebuggerSettings>) page.Items[1];
    var runAutomatically = (BoolOptionViewModel<PredictiveDebuggerSettings>) page.Items[2];

    Assert.Equal(new[] { "Predictive Debugger", "Show predicted values (beta)", "Start predictive debugger automatically" },
      page.Items.ConvertAll(item => item.Text));
    Assert.False(runAutomatically.IsEnabled);

    enabled.Checked = true;
    Assert.True(runAutomatically.IsEnabled);
    Assert.Equal(true, context.GetValue((PredictiveDebuggerSettings k) => k.PredictiveDebuggerEnabled));

    runAutomatically.Checked = true;
    // Disabling the checkbox leaves the stored auto-start value untouched, which the last assert
    // reads back.
    enabled.Checked = false;
    Assert.False(runAutomatically.IsEnabled);
    Assert.Equal(true, context.GetValue((PredictiveDebuggerSettings k) => k.PredictiveDebuggerRunAutomatically));
  }
}
