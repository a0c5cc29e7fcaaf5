/*
 * Formats a Link header value from URI and relation pairs, skipping pairs whose URI is null and
 * keeping input order. Two links yield <uri1>; rel="first",<uri2>; rel="last", joined by a bare
 * comma. An empty or all-null input gives an empty value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixdalin.Vms.Backend.RestServiceHost.Imp.Utilities
{
    public static class Rfc5988LinkFormatter
    {
        internal const char LinkListSeparator = ',';
        internal const char LinkRelationTypeSeparator = ';';

        internal const string RelationProperty = "rel";

        public static (string Name, string Value) CreateLinkHeader(IEnumerable<(Uri Uri, string Relation)> links)
        {
            if (links == null)
                throw new ArgumentNullException(nameof(links));

            var definedLinks = links.Where(link => link.Uri != null);
            var formattedLinks = definedLinks.Select(link => $"<{link.Uri}>{LinkRelationTypeSeparator} {RelationProperty}=\"{link.Relation}\"");
            return ("Link", string.Join(LinkListSeparator.ToString(), formattedLinks));
        }
    }
}
