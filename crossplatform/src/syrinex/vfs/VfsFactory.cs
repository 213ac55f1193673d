/*
 * Maps each VfsKind to a delegate that opens a repo root folder, with the default directory kind
 * registered by the static constructor before first use.
 */
namespace syrinex.vfs
{
    public static class VfsFactory
    {
        public delegate VfsFolder FolderMakerDelegate(long repoId, string descriptor);

        private static FolderMakerDelegate[] vfsKindMaker = new FolderMakerDelegate[5];
        
        static VfsFactory()
        {
            RegisterVfsKind(VfsKind.DEFAULT, VfsDefaultFolderImpl.OpenRepoFolder);
        }

        public static void RegisterVfsKind(VfsKind kind, FolderMakerDelegate folderMaker)
        {
            vfsKindMaker[(int) kind] = folderMaker;
        }

        public static VfsFolder MakeRepoRoot(VfsKind kind, long repoId, string descriptor)
        {
            // A kind never registered yields a null delegate, so this call throws.
            return vfsKindMaker[(int)kind](repoId, descriptor);
        }
    }
}
