/*
 * Declares that the components in this namespace depend on the code editing zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.ReSharper.Feature.Services;
using JetBrains.VsIntegration.Zones;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl.Intellisense
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<ICodeEditingZone>
  {
  }
}
