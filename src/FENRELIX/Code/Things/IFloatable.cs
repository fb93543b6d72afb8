/*
 * A transformable object with a settable attach offset along Z.
 */
namespace FENRELIX.Code.Things
{
    public interface IFloatable : ITransformable
    {
        float AttachOffsetZ { get; set; }
    }
}
