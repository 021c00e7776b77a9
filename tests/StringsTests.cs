/*
 * Checks resource texts and plural choices with the shipped resources. With the culture component
 * cleared, texts come from the error resource manager and Choice returns "???". The culture is
 * restored in finally so later tests see it.
 */
using JetBrains.Application.I18n;
using JetBrains.PsiFeatures.VisualStudio.SinceVs17.Resources;
using Xunit;

// The culture component and the log are global: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StringsTests
{
  [Fact]
  public void TextsComeFromTheShippedResourcesAndFallBackWithoutACultureComponent()
  {
    Assert.Equal("Show predicted values (beta)", Strings.ShowPredictedValuesBeta_Text);
    // The "file|files" choice picks the singular for 1 and the plural for 2.
    Assert.Equal("1 file", Strings.Choice("{0} {0:file|files}", 1));
    Assert.Equal("2 files", Strings.Choice("{0} {0:file|files}", 2));

    var culture = CultureContextComponent.Instance.Value;
    CultureContextComponent.Instance.Value = null;
    try
    {
      Assert.Equal(ErrorJetResourceManager.Instance.GetString("PredictiveDebugger_Text", null), Strings.PredictiveDebugger_Text);
      Assert.Equal("???", Strings.Choice("{0} {0:file|files}", 2));
    }
    finally
    {
      CultureContextComponent.Instance.Value = culture;
    }

    // After the restore, the shipped text is returned again.
    Assert.Equal("Predictive Debugger", Strings.PredictiveDebugger_Text);
  }
}
