/*
 * Describes one machine entry of an organization and converts lists of entries to and from JSON
 * with System.Text.Json.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using VeerOff.App;

namespace VeerOffCloud.DataTypes
{
    [Obfuscation(Exclude = true)]
    internal class OrganizationMachines
    {
        public string Name { get; init; } = StaticVariables.VeerTypes.Base64EncodeFromString(string.Empty);
        public int InternalID { get; init; }
        public int Version { get; init; }

        /// <summary>
        /// Uses default serializer options, so JSON property names match the declared ones: Name,
        /// InternalID, Version.
        /// </summary>
        internal static string ToJSON(List<OrganizationMachines> list)
        {
            return JsonSerializer.Serialize(list);
        }
        /// <summary>
        /// Returns null for the JSON literal null and throws JsonException on malformed text.
        /// </summary>
        internal static List<OrganizationMachines> FromJSON(string listJSON)
        {
            return JsonSerializer.Deserialize<List<OrganizationMachines>>(listJSON);
        }
    }
}
