/*
 * A transformable object whose opacity can be read and set.
 */
namespace FENRELIX.Code.Things
{
    public interface IFadeable : ITransformable
    {
        float Opacity { get; set; }
    }
}
