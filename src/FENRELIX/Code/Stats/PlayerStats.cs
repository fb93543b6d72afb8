/*
 * Tracks a player's kill and damage figures across games: lifetime totals, per-game records, the
 * previous game's results, and kill counts for each victim name. Combat code reports events
 * through trackKill and trackDamage during a game. endGame folds the running game into the records
 * and clears the per-game counters. save and load write and read the persistent figures as a fixed
 * sequence of ints and strings. Figures for the running or previous game are not persisted, so
 * load resets them to zero.
 */
using System;
using System.Collections.Generic;

namespace FENRELIX.Code.Stats {
	public class PlayerStats : StatPackage {
		/// <summary>
		/// Per-victim tally, matched by exact name; created on the first kill of that name, so it
		/// starts at one rather than zero.
		/// </summary>
		private class VictimRecord {
			public VictimRecord(string name) {
				m_name = name;
				m_kills = 1;
				m_currentGameKills = 1;
			}

			public void trackKill() {
				m_currentGameKills++;
				m_kills++;
			}
			public void onGameEnd() {
				m_currentGameKills = 0;
			}

			public void save(ISaveData saveData) {
				saveData.saveString(m_name);
				saveData.saveInt(m_kills);
			}

			/// <summary>
			/// Reads name and lifetime kills in the order save writes them; the current-game count
			/// is left at zero.
			/// </summary>
			public VictimRecord(ILoadData loadData) {
				m_name = loadData.loadString();
				m_kills = loadData.loadInt();
			}

			public string m_name;
			public int m_currentGameKills;
			public int m_kills;
		}

		public int m_lifetimeKills;
		public int m_lifetimeDamage;
		public int m_recordScore;
		public int m_recordKillsInAGame;
		public int m_recordDamageInAGame;
		public int m_recordKillStreak;

		private int m_killsThisGame;
		private int m_damageThisGame;
		private int m_currentKillStreak;
		/// <summary>
		/// Frame number of the most recent kill, used to decide whether the next kill continues a
		/// streak; zero outside a game.
		/// </summary>
		private int m_frameOfLastKill;
		private int m_scorePreviousGame;
		private int m_killsPreviousGame;
		private int m_damagePreviousGame;
		private List<VictimRecord> m_unitKills = new List<VictimRecord>();

		public PlayerStats(string name) : base(name) {
		}

		/// <summary>
		/// Counts a kill toward lifetime and game totals, the victim's own tally, and the kill
		/// streak.
		/// </summary>
		public override void trackKill(string victimName) {
			m_lifetimeKills ++;
			m_killsThisGame ++;

			VictimRecord record = getVictimRecord(victimName);
			if(record != null) {
				record.trackKill();
			}
			else {
				record = new VictimRecord(victimName);
				m_unitKills.Add(record);
			}

			// Keep track of kill streaks.
			if(World.getFrame() < m_frameOfLastKill + 120) {
				m_currentKillStreak ++;
				if(m_currentKillStreak > m_recordKillStreak) {
					m_recordKillStreak = m_currentKillStreak;
				}
			}
			else {
				// A kill 120 or more frames after the previous one starts over, and counts as zero
				// rather than one.
				m_currentKillStreak = 0;  // No streak
			}
			// Stamping the frame after the comparison measures each kill against the one before
			// it. Kills at frames 1000, 1050 and 1100 give streaks of 0, 1 and 2, and the record
			// becomes 2.
			m_frameOfLastKill = World.getFrame();
		}

		public override void trackDamage(int damage) {
			m_lifetimeDamage += damage;
			m_damageThisGame += damage;
		}

		/// <summary>
		/// Record comparisons must run before the per-game counters are zeroed. Otherwise this
		/// game's totals are lost.
		/// </summary>
		public override void endGame() {
			if(m_killsThisGame > m_recordKillsInAGame) {
				m_recordKillsInAGame = m_killsThisGame;
			}

			foreach(VictimRecord record in m_unitKills) {
				record.onGameEnd();
			}
			
			if(m_damageThisGame > m_recordDamageInAGame) {
				m_recordDamageInAGame = m_damageThisGame;
			}
			// Copies the finished game's totals so the previous-game getters can show them until
			// the next endGame.
			m_killsPreviousGame = m_killsThisGame;
			m_damagePreviousGame = m_damageThisGame;
			m_killsThisGame = 0;
			m_damageThisGame = 0;
			m_currentKillStreak = 0;
			m_frameOfLastKill = 0;
		}

		public void clearVictimRecord(string name) {
			foreach(VictimRecord record in m_unitKills) {
				if(record.m_name == name) {
					// Returning right after Remove stops the foreach from moving on over the
					// changed list, which would throw. Only the first record with that name is
					// removed.
					m_unitKills.Remove(record);
					return;
				}
			}
		}

		/// <summary>
		/// Writes six ints, then the victim count, then a name and kill count for each victim. load
		/// must read them in exactly this order.
		/// </summary>
		public override void save(ISaveData saveData) {
			saveData.saveInt(m_lifetimeKills);
			saveData.saveInt(m_lifetimeDamage);
			saveData.saveInt(m_recordScore);
			saveData.saveInt(m_recordKillsInAGame);
			saveData.saveInt(m_recordDamageInAGame);
			saveData.saveInt(m_recordKillStreak);
			
			saveData.saveInt(m_unitKills.Count);
			foreach(VictimRecord record in m_unitKills) {
				record.save(saveData);
			}
		}

		public override void load(ILoadData loadData) {
			// Reset all counters
			m_lifetimeKills = 0;
			m_lifetimeDamage = 0;
			m_unitKills.Clear();
			m_recordScore = 0;
			m_recordKillsInAGame = 0;
			m_recordDamageInAGame = 0;
			m_recordKillStreak = 0;
			m_killsThisGame = 0;
			m_damageThisGame = 0;
			m_currentKillStreak = 0;
			m_frameOfLastKill = 0;
			m_scorePreviousGame = 0;
			m_killsPreviousGame = 0;
			m_damagePreviousGame = 0;

			// Reads in the same order save writes them; any change to one side must be matched on
			// the other.
			m_lifetimeKills = loadData.loadInt();
			m_lifetimeDamage = loadData.loadInt();
			m_recordScore = loadData.loadInt();
			m_recordKillsInAGame = loadData.loadInt();
			m_recordDamageInAGame = loadData.loadInt();
			m_recordKillStreak = loadData.loadInt();
			
			
			// The count stored by save tells how many victim records follow.
			int size = loadData.loadInt();
			for(int i = 0; i < size; i ++) {
				VictimRecord record = new VictimRecord(loadData);
				m_unitKills.Add(record);
			}
		}

		public int getLifetimeKills() { return m_lifetimeKills; }
		public int getLifetimeDamage() { return m_lifetimeDamage; }
		public int getRecordScore() { return m_recordScore; }
		public int getRecordKillsInAGame() { return m_recordKillsInAGame; }
		public int getRecordDamageInAGame() { return m_recordDamageInAGame; }
		public int getRecordKillStreak() { return m_recordKillStreak; }
		public int getScorePreviousGame() { return m_scorePreviousGame; }
		public int getKillsPreviousGame() { return m_killsPreviousGame; }
		public int getDamagePreviousGame() { return m_damagePreviousGame; }
		public int getKillsCurrentGame() { return m_killsThisGame; }
		/// <summary>
		/// Returns zero for a name with no record. A record restored by load also gives zero until
		/// that victim is killed again this game.
		/// </summary>
		public int getKillsCurrentGame(string victimName) {
			foreach(VictimRecord record in m_unitKills) {
				if(record.m_name == victimName) {
					return record.m_currentGameKills;
				}
			}
			return 0;
		}
		public int getDamageCurrentGame() { return m_damageThisGame; }
		public int getLifetimeKills(string victimName) {
			foreach(VictimRecord record in m_unitKills) {
				if(record.m_name == victimName) {
					return record.m_kills;
				}
			}
			return 0;
		}

		private VictimRecord getVictimRecord(string name) {
			foreach(VictimRecord record in m_unitKills) {
				if(record.m_name == name) {
					return record;
				}
			}
			return null;
		}
	}
}
