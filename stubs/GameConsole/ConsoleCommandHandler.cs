// Stands in for the command delegate of the outside drop-down game console (not available).
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public delegate void ConsoleCommandHandler(IGameConsole console, GameTime gameTime, string[] args);
}
