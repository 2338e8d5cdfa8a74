using ZaltaNix.Contracts;
using Windows.Networking.Connectivity;

namespace ZaltaNix.Services;

/// <summary>
/// WinRT-backed implementation that asks the OS what the active connection profile is costing us.
/// Keeps every WinRT call inside the Services layer, away from the ViewModel host.
/// </summary>
public sealed class WinRtConnectionCostProvider : IConnectionCostProvider
{
   /// <summary>
   /// Returns null when there is no internet profile, no cost information, or the WinRT call
   /// throws, so callers must treat null as unknown.
   /// </summary>
   public ConnectionCostSnapshot? TryGetCurrent()
   {
      try
      {
         var profile = NetworkInformation.GetInternetConnectionProfile();
         var cost = profile?.GetConnectionCost();
         if (cost is null)
            return null;

         // Any cost type other than Unrestricted counts as metered, and roaming forces metered
         // even on an unrestricted plan.
         var metered = cost.NetworkCostType != NetworkCostType.Unrestricted || cost.Roaming;
         var dataLimited = cost.ApproachingDataLimit || cost.OverDataLimit;
         return new ConnectionCostSnapshot(metered, dataLimited);
      }
      catch
      {
         return null;
      }
   }
}
