/*
 * Maps an access identifier to a level. GetAccessLevel<TAccessLevel> asks each registered provider
 * in list order, and the first identifier that resolves decides the result. The parameterless
 * overload supplies a fixed string-to-AccessLevel table, falls back to Common for unknown
 * identifiers, and returns Unauthorized when nothing resolves.
 */
using System;
using System.Collections.Generic;
using NLog;

namespace DalnoNix.AccessManager
{
    /// <summary>
    /// Only the first six members are produced by the parameterless GetAccessLevel.
    /// </summary>
    public enum AccessLevel
    {
        Developing,
        Production,
        Service,
        CmProduction,
        Common,
        Unauthorized,
        // The program's levels, in ascending order of access: it compares them with <=.
        AccessError,
        AccessLowest,
        None,
        User,
        Professional,
        Factory,
        Developer,
        AccessHighest
    }

    public class AccessManager
    {
        private static ILogger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared static list that callers populate before asking for a level; its order sets
        /// provider priority.
        /// </summary>
        public static List<IAccessProvider> Providers { get; } = new List<IAccessProvider>();

        /// <summary>
        /// Reads the identifier from the Providers and maps it to an AccessLevel
        /// </summary>
        public static TAccessLevel GetAccessLevel<TAccessLevel>(
            Dictionary<string, TAccessLevel> mapping,
            TAccessLevel? defaultLevel,
            TAccessLevel unauthorizedLevel)
            where TAccessLevel : struct, Enum
        {
            foreach(var provider in Providers)
            {
                var identifier = provider.GetAccessIdentifier();

                if(identifier != null)
                {
                    _log.Debug("Access Identifier from [" + provider.Name + "]: " + identifier);

                    // With a default, the first non-null unknown identifier ends the search at
                    // once; without one, the search moves on to the next provider.
                    if (!mapping.ContainsKey(identifier) && defaultLevel.HasValue)
                    {
                        _log.Debug(string.Format("Identifier not known. Returning default level: {0}", defaultLevel.Value));

                        return defaultLevel.Value;
                    }

                    if (mapping.ContainsKey(identifier))
                    {
                        var accessLevel = mapping[identifier];

                        // Provider found
                        _log.Debug(string.Format("Access level found: {0}", accessLevel));

                        return accessLevel;
                    }
                }
                else
                {
                    _log.Debug("No Access Identifier from [" + provider.Name + "]");
                }
            }

            // No Provider found
            _log.Debug(string.Format("Unauthorized. Returning level {0}", unauthorizedLevel));
            // Reached when Providers is empty, when every identifier is null, or when no default
            // is given and no identifier is in the mapping.
            return unauthorizedLevel;
        }

        public static AccessLevel GetAccessLevel()
        {
            // Lookup uses the default case-sensitive string comparer, so "service" yields Common
            // and "Service" yields Service.
            var mapping = new Dictionary<string, AccessLevel>
            {
                { "Develop", AccessLevel.Developing },
                { "Produkt", AccessLevel.Production },
                { "Service", AccessLevel.Service },
                { "CmProd", AccessLevel.CmProduction }
            };

            return GetAccessLevel(mapping, AccessLevel.Common, AccessLevel.Unauthorized);
        }
    }
}
