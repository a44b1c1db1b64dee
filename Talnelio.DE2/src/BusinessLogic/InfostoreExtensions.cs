/*
 * Classifies a store as OneDrive or Microsoft Teams only when it is a target and its title
 * contains that name, matched case-sensitively.
 */
using System;
using System.Linq;

namespace Talnelio.DE2.BusinessLogic
{
    public static class InfostoreExtensions
    {
        public static bool IsOneDrive(this InfoStore store)
        {
            return store.IsTarget && store.Title.Contains("OneDrive");
        }

        public static bool IsMicrosoftTeams(this InfoStore store)
        {
            return store.IsTarget && store.Title.Contains("Microsoft Teams");
        }
    }
}
