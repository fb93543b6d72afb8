/*
 * Tracks a unit type's kills and damage, both lifetime and for the current game. The victim name
 * passed to trackKill is ignored. Only the two lifetime totals are saved and loaded, in that
 * order. Per-game counters reset at endGame. m_numBuilt is neither saved nor touched by these
 * methods.
 */
namespace FENRELIX.Code.Stats {
	public class UnitStats : StatPackage {
		public UnitStats(string name) : base(name) {
		}
		public override void trackKill(string victimName) {
			m_lifetimeKills ++;
			m_killsThisGame ++;
			m_frameOfLastKill = World.getFrame();
		}

		public override void trackDamage(int damage) {
			m_lifetimeDamage += damage;
			m_damageThisGame += damage;
		}

		public override void endGame() {
			m_killsThisGame = 0;
			m_damageThisGame = 0;
			m_frameOfLastKill = 0;
		}

		public override void save(ISaveData saveData) {
			saveData.saveInt(m_lifetimeKills);
			saveData.saveInt(m_lifetimeDamage);
		}

		public override void load(ILoadData loadData) {
			m_lifetimeKills = loadData.loadInt();
			m_lifetimeDamage = loadData.loadInt();
		}

		public int getLifetimeKills() { return m_lifetimeKills; }
		public int getLifetimeDamage() { return m_lifetimeDamage; }

		public int m_numBuilt;
		public int m_lifetimeKills;
		public int m_lifetimeDamage;
		public int m_killsThisGame;
		public int m_damageThisGame;
		public int m_frameOfLastKill;
	}
}
