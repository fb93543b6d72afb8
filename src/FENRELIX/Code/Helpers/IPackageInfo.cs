/*
 * Contract for adding texture names to a set, given a set of visited IPackageInfo objects.
 */
using System.Collections.Generic;

namespace FENRELIX.Code.Helpers
{
    public interface IPackageInfo
    {
        void getTextureNames(HashSet<string> textures, HashSet<IPackageInfo> visited);
    }
}
