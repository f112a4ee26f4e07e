// Stand-in for the maker's RSG.Rocky library: requests sent to the running game (warp the player,
// pick an entity). The game's remote-command link is not included here: a request is
// written to the application log as the command it would send, and not delivered.
using System;
using System.Globalization;
using System.Net;
using System.Numerics;
using RSG.Base.Logging;

namespace RSG.Rocky
{
    public static class Utils
    {
        /// <summary>
        /// Asks the game at the address to move the player to the position.
        /// </summary>
        public static void WarpToLocationInGame(IPAddress address, Vector3 position)
        {
            SendGameCommand(address, String.Format(CultureInfo.InvariantCulture, "warp {0:R} {1:R} {2:R}", position.X, position.Y, position.Z));
        }

        /// <summary>
        /// Asks the game at the address to select the entity in its entity picker.
        /// </summary>
        public static void GamePickerEntitySelect(IPAddress address, ulong entityID)
        {
            SendGameCommand(address, String.Format(CultureInfo.InvariantCulture, "picker_select 0x{0:X}", entityID));
        }

        private static void SendGameCommand(IPAddress address, string command)
        {
            LogFactory.ApplicationLog.Warning(String.Format("Game command '{0}' for {1} not sent: the game's remote-command link is not available.", command, address));
        }
    }
}
