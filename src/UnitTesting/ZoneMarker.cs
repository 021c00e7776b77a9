// ReSharper disable once CheckNamespace
namespace JetBrains.PsiFeatures.VisualStudio.SinceVs17.UnitTesting
{
  using Application.BuildScript.Application.Zones;
  using JetBrains.ReSharper.UnitTestFramework;

  /// <summary>
  /// Declares that the unit testing components in this namespace depend on the unit testing zone.
  /// </summary>
  [ZoneMarker]
  public class ZoneMarker : IRequire<IUnitTestingZone> { }
}
