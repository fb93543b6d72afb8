/*
 * A transformable object whose scale can be read and set.
 */
namespace FENRELIX.Code.Things
{
    public interface IScalable : ITransformable
    {
        float Scale { get; set; }
    }
}
