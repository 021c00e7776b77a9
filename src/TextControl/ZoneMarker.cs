/*
 * Declares that the text control components in this namespace depend on the VS text controls zone,
 * the PsiFeatures implementation zone and the Rd framework zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Platform.RdFramework;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.VsIntegration.Zones;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.TextControl
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IVsTextControlsZone>, IRequire<PsiFeaturesImplZone>, IRequire<IRdFrameworkZone>
  {
  }
} 
