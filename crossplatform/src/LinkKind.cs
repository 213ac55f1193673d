/// <summary>
/// The kinds of link rows in a segment's entry table (NodeRepository). They are not folder kinds (syrinex.vfs.VfsKind,
/// 1 and up): the folder listings take only rows of kind above 0.
/// </summary>
internal enum LinkKind
{
    Soft = -2,
    Hard = -1,
}
