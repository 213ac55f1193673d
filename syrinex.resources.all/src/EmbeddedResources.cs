/*
 * Returns the assembly compiled from this code, not the caller's, via reflection.
 */
using System.Reflection;

namespace syrinex
{
    public class EmbeddedResources
    {
        public static Assembly GetEmbeddedResourceAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }
    }
}
