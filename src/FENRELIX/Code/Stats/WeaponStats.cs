/*
 * Records the largest damage value reported in one trackDamage call, and the frame of the last
 * kill. Only the damage record is saved and loaded, as a single int. endGame clears the kill frame
 * but keeps the record.
 */
namespace FENRELIX.Code.Stats {
	public class WeaponStats : StatPackage {
		public WeaponStats(string name) : base(name) {
		}
		public override void trackKill(string victimName) {
			m_frameOfLastKill = World.getFrame();
		}

		public override void trackDamage(int damage) {
			if(damage > m_recordDamageInAShot) {
				m_recordDamageInAShot = damage;
			}
		}

		public override void endGame() {
			m_frameOfLastKill = 0;
		}

		public override void save(ISaveData saveData) {
			saveData.saveInt(m_recordDamageInAShot);
		}

		public override void load(ILoadData loadData) {
			m_recordDamageInAShot = loadData.loadInt();
		}

		public int getRecordDamageInAShot() { return m_recordDamageInAShot; }

		private int m_recordDamageInAShot;
		private int m_frameOfLastKill;
	}
}
