/*
 * Declares two queries: whether a named asset is loaded, and canLoad.
 */
namespace FENRELIX.Code.Helpers
{
    public interface IAssetLoadHelper
    {
        bool isAssetLoaded(string assetName);
        bool canLoad();
    }
}
