/// <summary>
/// Version 2 added the mapping between base names and local identifiers.
/// </summary>
internal partial class TransactionalDbStore {
	const string LabelSequenceUpgradeStatement = StringRegistry.CreateTableStatement;
}
