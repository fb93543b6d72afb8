// Stands in for XNA 3.1's StorageContainer, which MonoGame lacks; saves go through EasyStorage instead.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer : IDisposable
    {
        /// <summary>
        /// This does nothing in this stub, unlike XNA 3.1, where disposing a container commits its
        /// written files.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
