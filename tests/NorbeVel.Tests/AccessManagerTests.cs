/*
 * Checks how AccessManager picks an access level from the identifiers handed back by its static
 * Providers list, using providers with fixed identifiers and the two dongle providers with no
 * dongle attached. Each test first clears and refills that shared list through UseProviders,
 * because the list outlives a single test. The expectations pin down three things: the order in
 * which providers are asked, how the default and error levels act, and the mapping the
 * parameterless overload uses.
 */
using System.Collections.Generic;
using DalnoNix.AccessManager;
using DalnoNix.AccessManager.EnkyAL;
using DalnoNix.AccessManager.EnkySL;
using Xunit;

namespace NorbeVel.Tests
{
    public class AccessManagerTests
    {
        /// <summary>
        /// Reports the identifier it was built with, null included, so a test can stand for a
        /// provider that has no identifier.
        /// </summary>
        private class FixedProvider : IAccessProvider
        {
            private readonly string _identifier;
            public FixedProvider(string identifier) { _identifier = identifier; }
            public string Name => "Fixed";
            public string GetAccessIdentifier() => _identifier;
        }

        private static readonly Dictionary<string, AccessLevel> Mapping = new Dictionary<string, AccessLevel>
        {
            { "Develop", AccessLevel.Developer },
            { "Service", AccessLevel.Professional },
        };

        private static void UseProviders(params string[] identifiers)
        {
            AccessManager.Providers.Clear();
            foreach (var identifier in identifiers)
            {
                AccessManager.Providers.Add(new FixedProvider(identifier));
            }
        }

        [Fact]
        public void TheFirstProviderWithAKnownIdentifierDecides()
        {
            // The null identifier is passed over, and "Service" maps to Professional before
            // "Develop" is reached, so the first known identifier wins rather than the highest
            // level.
            UseProviders(null, "Service", "Develop");
            Assert.Equal(AccessLevel.Professional,
                AccessManager.GetAccessLevel(Mapping, AccessLevel.AccessLowest, AccessLevel.AccessError));
        }

        [Fact]
        public void AnUnknownIdentifierGivesTheDefaultElseMovesOn()
        {
            // With a default given, the unknown "Other" gives AccessLowest at once and "Develop"
            // is never asked.
            UseProviders("Other", "Develop");
            Assert.Equal(AccessLevel.AccessLowest,
                AccessManager.GetAccessLevel(Mapping, AccessLevel.AccessLowest, AccessLevel.AccessError));
            // With a null default, the unknown identifier is skipped and the next provider,
            // "Develop", decides.
            Assert.Equal(AccessLevel.Developer,
                AccessManager.GetAccessLevel(Mapping, null, AccessLevel.AccessError));

            UseProviders("Other");
            // An unknown identifier only, with no default, ends at the error level.
            Assert.Equal(AccessLevel.AccessError, AccessManager.GetAccessLevel(Mapping, null, AccessLevel.AccessError));
        }

        [Fact]
        public void NoIdentifierAnywhereIsUnauthorized()
        {
            UseProviders();
            Assert.Equal(AccessLevel.AccessError,
                AccessManager.GetAccessLevel(Mapping, AccessLevel.AccessLowest, AccessLevel.AccessError));
            // Providers that all give null lead the parameterless overload to Unauthorized.
            UseProviders(null, null);
            Assert.Equal(AccessLevel.Unauthorized, AccessManager.GetAccessLevel());
        }

        [Fact]
        public void TheBuiltInMappingKnowsDevelopAndDefaultsToCommon()
        {
            UseProviders("Develop");
            Assert.Equal(AccessLevel.Developing, AccessManager.GetAccessLevel());
            // The built-in mapping matches case-sensitively, so "develop" falls to its default,
            // Common.
            UseProviders("develop");
            Assert.Equal(AccessLevel.Common, AccessManager.GetAccessLevel());
        }

        [Fact]
        public void WithNoDongleTheDongleProvidersRefuse()
        {
            // By the EnkyAL constructor's rule, 0x0000000100000002 is developer id 1 and product
            // id 2.
            var enkySl = new EnkySLAccessProvider(0x0000000100000002UL);
            var enkyAl = new EnkyALAccessProvider(0x0000000100000002UL, 0x0000000300000004UL);
            Assert.Null(enkySl.GetAccessIdentifier());
            Assert.Null(enkyAl.GetAccessIdentifier());

            AccessManager.Providers.Clear();
            AccessManager.Providers.Add(enkySl);
            AccessManager.Providers.Add(enkyAl);
            Assert.Equal(AccessLevel.Unauthorized, AccessManager.GetAccessLevel());
        }
    }
}
