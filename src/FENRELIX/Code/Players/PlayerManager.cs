/*
 * Keeps the static list of local players and passes game-wide calls such as update, input, world
 * reset and start, rumble and map changes on to each one in list order. addPlayer first removes
 * any player with the same PlayerIndex, so the list holds at most one player per index, and
 * registers the new player with the in-game UI when one exists. Queries return the shared list
 * itself, the first player or unit, a player by index, or the average location of players that
 * have units.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Combat;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Players
{
    public static class PlayerManager
    {
        private static List<Player> m_players                       = new List<Player>();

        private static Map m_map;

        public static void init(Map map)
        {
            m_map                           = map;
        }

        public static void              reset()
        {
            foreach (Player player in m_players)
            {
                player.reset();
            }
        }

        public static void              removePlayer(PlayerIndex index)
        {
            int i;
            // The loop leaves i on the match, or at Count when there is none; the break keeps i on
            // the match even with no UI, so the player is still removed.
            for (i = 0; i < m_players.Count; i++)
            {
                if (m_players[i].Index == index)
                {
                    InGameUI ui                 = GameplayScreen.getInGameUI();
                    if (ui == null)
                    {
                        break;
                    }
                    ui.removePlayer(m_players[i]);
                    break;
                }
            }
            if (i != m_players.Count)
            {
                m_players.RemoveAt(i);
            }
        }

        public static void              addPlayer(PlayerIndex index)
        {
            // Removing first keeps the list to one player per index.
            removePlayer(index);

            Player player                   = new Player(GameDataManager.getPlayerData("Player"), index);
            player.handleInput();
            m_players.Add(player);
            
            InGameUI ui                     = GameplayScreen.getInGameUI();
            if (ui != null)
            {
                ui.addPlayer(player);
                // The map comes from the UI; without a UI the player has no map until setMap is
                // called.
                player.setMap(ui.getMap());
            }
        }

        public static void              setMap(Map map)
        {
            foreach (Player player in m_players)
            {
                player.setMap(map);
            }
        }

        public static void              update(float elapsedSeconds)
        {
            foreach (Player player in m_players)
            {
                player.update(elapsedSeconds);
            }
        }

        public static void              handleInput()
        {
            foreach(Player player in m_players)
            {
                player.handleInput();
            }
        }

        public static void              onWorldReset()
        {
            foreach (Player player in m_players)
            {
                player.onWorldReset();
            }
        }

        public static void              onWorldStart()
        {
            foreach (Player player in m_players)
            {
                player.onWorldStart();
            }
        }

        public static void              requestRumble(float fraction)
        {
            foreach (Player player in m_players)
            {
                player.requestRumble(fraction);
            }
        }

        public static void              onWaveComplete()
        {
            foreach (Player player in m_players)
            {
                player.onWaveComplete();
            }
        }
        
        public static List<Player>      getPlayers()
        {
            // The live list is returned, so callers see later adds and removes.
            return m_players;
        }

        public static List<Player>      getActivePlayers()
        {
            return m_players;
        }

        public static int               getNumPlayers()
        {
            return m_players.Count;
        }

        public static Player            getPlayer()
        {
            // Throws when the list is empty, unlike getPlayer(index) and getFirstPlayerUnit, which
            // return null.
            return m_players[0];
        }

        public static Player            getPlayer(PlayerIndex playerIndex)
        {
            if (m_players.Count == 0)
            {
                return null;
            }
            
            // Returns null when no player has that index.
            return m_players.FirstOrDefault(p => p.Index == playerIndex);
        }

        public static PlayerUnit        getFirstPlayerUnit()
        {
            if (m_players.Count < 1)
            {
                return null;
            }

            return m_players[0].getUnit();
        }

        public static Vector2           getAverageUnitLocation()
        {
            // Players without units are skipped and Vector2.Zero is returned when none have one;
            // units at (0,0) and (100,50) give (50,25).
            Vector2 result              = Vector2.Zero;

            int count                   = 0;
            foreach (Player player in m_players)
            {
                if (player.getUnit() != null)
                {
                    result              = Vector2.Add(result, player.getUnit().getLocation());
                    count               += 1;
                }
            }
            
            if (count > 0)
            {
                result                  = Vector2.Divide(result, count);
            }

            return result;
        }

        public static bool              hasAnyPlayerMoved()
        {
            foreach (Player player in m_players)
            {
                if (player.hasMoved())
                {
                    return true;
                }
            }

            return false;
        }

        public static bool              areAllPlayersConnected()
        {
            // With mouse or WASD control, every player counts as connected.
            if (ConfigOptions.UseMouse
                || ConfigOptions.UseWASD)
            {
                return true;
            }

            foreach (Player player in m_players)
            {
                if (!player.IsConnected)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool             isPlayerActive(PlayerIndex index)
        {
            foreach (Player player in m_players)
            {
                if (player.Index == index)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
