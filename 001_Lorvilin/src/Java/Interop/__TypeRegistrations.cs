/*
 * Passes the type manager an empty list of Java packages and converters, and supplies a helper
 * that resolves a Java type name to a managed type.
 */
namespace Java.Interop {

	/// <summary>This class implements the registration logic for preserving managed types</summary>
	internal class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new string[]{ },
					new System.Converter<string, global::System.Type>[0]
			);
		}

		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			var type = TypeManager.LookupTypeMapping (mappings, javaType);
			// A missing mapping returns null at once, so Type.GetType is never handed a null name,
			// which would throw.
			if (type == null) {
				return null;
			}

			return global::System.Type.GetType (type);
		}
	}
}
