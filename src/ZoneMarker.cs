// ReSharper disable once CheckNamespace

using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Platform.VisualStudio.SinceVs17.Zones;
using JetBrains.Platform.RdFramework;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.VsIntegration.Zones;

namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17
{
  /// <summary>
  /// Declares the zones this whole namespace depends on: the since-VS17 environment zone, the
  /// PsiFeatures implementation zone, the VS text controls zone and the Rd framework zone.
  /// </summary>
  [ZoneMarker]
  public class ZoneMarker : IRequire<ISinceVs17EnvZone>, IRequire<PsiFeaturesImplZone>, IRequire<IVsTextControlsZone>, IRequire<IRdFrameworkZone>
  {
  }
}
