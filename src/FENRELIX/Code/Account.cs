/*
 * Keeps one process-wide login flag and player name in static fields, so every caller reads and
 * changes the same state.
 */
using Microsoft.Xna.Framework;

namespace FENRELIX.Code {
	public class Account {
		static bool m_loggedIn;
		static string m_name;

		public static void setName(string name) {
			m_name = name;
		}
		public static void login() {
			m_loggedIn = true;
		}
		public static void logout() {
			m_loggedIn = false;
		}
		public static bool isLoggedIn() {
			return m_loggedIn;
		}
		public static string getName() {
			return m_name;
		}
	}
}
