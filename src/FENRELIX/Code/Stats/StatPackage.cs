/*
 * Base class for named stat trackers whose virtual hooks do nothing. Subclasses override the
 * events they record; the parameterless constructor leaves the name null.
 */
namespace FENRELIX.Code.Stats {
	public class StatPackage {
		protected string m_name;
		public StatPackage() {
		}
		public StatPackage(string name) {
			m_name = name;
		}
		public virtual void trackKill(string victimName) { }
		public virtual void trackDamage(int damage) { }
		public virtual void endGame() { }

		public virtual void save(ISaveData saveData) { }
		public virtual void load(ILoadData loadData) { }

		public string getName() { return m_name; }
	}
}
