/*
 * Empty marker interface shared by the opacity, offset, angle, scale and location interfaces.
 */
namespace FENRELIX.Code.Things
{
    public interface ITransformable
    {
    }
}
