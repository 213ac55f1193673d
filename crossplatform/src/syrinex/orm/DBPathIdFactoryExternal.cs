namespace syrinex.orm {
	/// <summary>
	/// <para>DBPathIdFactoryExternal includes the methods available to clients wanting to change the mapping
	/// between local identifiers and base names.</para></summary>
	public static class DBPathIdFactoryExternal {

#pragma warning disable IDE0069
		/// <summary>
		/// Must be set through SetStore before any public method is called, otherwise those calls
		/// throw NullReferenceException.
		/// </summary>
		static TransactionalDbStore		fo;   // Disposable fields should be disposed... dealt with elsewhere.
#pragma warning restore IDE0069		

		internal static void SetStore(TransactionalDbStore contractFactory) {
			fo = contractFactory;
		}
		
		/// <summary>
		/// <para>Establishes the mapping from an id onto a base name.</para></summary>
		/// <param name="localIdentifier">The local identifier.</param>
		/// <param name="baseName">The base name.</param>
		public static void SetBaseNameForLocalIdentifier(
					string localIdentifier, 
					string baseName) {
			fo.SetBaseNameForLocal(localIdentifier, baseName);
		}

		/// <summary>
		/// <para>The opposite of SetBaseNameForLocalIdentifier.   Establishes the mapping from a supplied
		/// base name to an id.</para></summary>
		/// <param name="baseName">The base name.</param>
		/// <param name="localIdentifier">The local identifier.</param>
		public static void SetLocalIdentifierForBaseName(
				string baseName, 
				string localIdentifier) {
			// This forwards to SetBaseNameForLocal, not to
			// SetLocalForBaseName, so the pair is stored in the same direction as
			// SetBaseNameForLocalIdentifier.
			fo.SetBaseNameForLocal(localIdentifier, baseName);
		}

		/// <summary>
		/// <para>Retrieves the local identifier value given the base name.</para></summary>
		/// <param name="baseName">The base name to look up.</param>
		/// <returns>The mapping table value for the base name supplied.</returns>
		public static string GetLocalIdentifier(
				string baseName) {
			return fo.GetLocalForBaseName(baseName);
		}

		/// <summary>
		/// <para>The opposite of GetLocalIdentifier... provides the corresponding base value
		/// given the supplied id value.</para></summary>
		/// <param name="localIdentifier">The local identifier to look up.</param>
		/// <returns>The mapping table value for the id supplied.</returns>
		public static string GetBaseName(
				string localIdentifier) {
			return fo.GetBaseNameForLocal(localIdentifier);
		}
	}
}
