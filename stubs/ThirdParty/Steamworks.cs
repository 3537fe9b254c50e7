// Stand-in for Steamworks.NET's SteamUserStats: a plain sign-in service stand-in that records the achievements set.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        public static List<string> achievements = new List<string>();

        // A new achievement is shown as a line, as the service shows its unlock.
        public static bool SetAchievement(string pchName)
        {
            if (!achievements.Contains(pchName)) { achievements.Add(pchName); UnityEngine.Debug.Log("Achievement: " + pchName); }
            return true;
        }
        public static bool StoreStats() { return true; }
    }
}
