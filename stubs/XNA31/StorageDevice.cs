// Stands in for XNA 3.1's StorageDevice, which MonoGame lacks; saves go through EasyStorage instead.
namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer();
        }
    }
}
