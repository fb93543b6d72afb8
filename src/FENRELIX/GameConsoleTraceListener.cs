/*
 * Routes System.Diagnostics trace output into the game console given to the constructor. Write and
 * WriteLine both forward the text at DEBUG level, and WriteLine appends a newline first.
 */
using System.Diagnostics;
using Microsoft.Xna.Framework;

namespace FENRELIX
{
    public class GameConsoleTraceListener : TraceListener
    {
        #region Private Data

        IGameConsole m_console;

        #endregion

        #region Public Functions

        public GameConsoleTraceListener(IGameConsole console)
        {
            m_console = console;
        }

        public override void Write(string message)
        {
            m_console.Log(message, ConsoleMessageLevel.DEBUG);
        }

        public override void WriteLine(string message)
        {
            m_console.Log(string.Format("{0}\n", message), ConsoleMessageLevel.DEBUG);
        }

        #endregion
    }
}
