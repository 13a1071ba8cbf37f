// Stand-in for Mono.Android: the table of Java type names to managed type names a binding registers.
using System;
using System.Collections.Generic;

namespace Java.Interop
{
    public static class TypeManager
    {
        static readonly Dictionary<string, Converter<string, Type>[]> Packages = new Dictionary<string, Converter<string, Type>[]>();

        /// <summary>
        /// Keeps, for each Java package, the lookups that map its Java type names to managed types.
        /// </summary>
        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (Packages)
            {
                for (var i = 0; i < packages.Length && i < lookups.Length; i++)
                {
                    Packages[packages[i]] = new[] { lookups[i] };
                }
            }
        }

        /// <summary>
        /// Each mapping reads "java/type/Name:Managed.Type, Assembly"; gives the managed name for the Java
        /// type, or null when no mapping names it.
        /// </summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            if (mappings == null || javaType == null)
            {
                return null;
            }

            foreach (var mapping in mappings)
            {
                var colon = mapping.IndexOf(':');
                if (colon > 0 && string.CompareOrdinal(mapping, 0, javaType, 0, Math.Max(colon, javaType.Length)) == 0 && colon == javaType.Length)
                {
                    return mapping.Substring(colon + 1);
                }
            }

            return null;
        }
    }
}
