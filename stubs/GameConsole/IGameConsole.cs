// Stands in for the interface of the outside drop-down game console (not available).
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace FENRELIX
{
    public interface IGameConsole
    {
        bool IsOpen { get; }
        void Open(Keys closeKey);
        void Log(string message, ConsoleMessageLevel level);
        void SetLogLevelCustomColor(uint level, Color color);
        void BindCommandHandler(string command, ConsoleCommandHandler handler);
    }
}
