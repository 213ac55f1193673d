namespace syrinex.filesystem
{
    /// <summary>
    /// The tables of the settings database (TransactionalDbStore) whose highest id seeds the id counters.
    /// </summary>
    internal static class SYRINEXPath
    {
        internal const string labelSequenceStmtName = "label_sequence";
        internal const string baseNameAndLocalIdentifierStmtName = "basename_localid";
    }
}
