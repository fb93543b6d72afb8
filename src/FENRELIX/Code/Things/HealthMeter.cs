/*
 * Health ring drawn as two decals attached to a LivingThing. One decal picks a numbered pip
 * texture for the displayed health fraction; the other pulses red on the last pip when health is
 * low. setup creates both decals and the texture-name tables, and owners with the default 24-pip
 * settings share static tables. update eases the displayed fraction toward the owner's real
 * fraction each frame. onDamaged, onHealed and the scale methods grow or shrink the ring over 0.2
 * seconds.
 */
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
	public class HealthMeter
	{
		Decal m_powerDecal;
		Decal m_powerDecalLastPip;
		string[] m_powerDecalNames;
		string[] m_powerDecalLastPipNames;

		private static string[] s_powerDecalNames24;
		private static string[] s_powerDecalLastPipNames24;
		private static string s_powerDecalPrefix = "Decals\\Power_Circle_Green\\Power_Circle_Green_";
		private static string s_powerDecalLastPipPrefix = "Decals\\Power_Circle_Gray\\Power_Circle_Gray_";
		const float s_lowHealthThreshold = 0.4f;
		const int s_numPips = 24;
		static HealthMeter()
		{
			s_powerDecalNames24 = new string[s_numPips + 1];
			for (int i = 0; i < s_powerDecalNames24.Length; ++i)
			{
				s_powerDecalNames24[i] = s_powerDecalPrefix + Functions.padZeroes(i, 2);
			}

			// Holds 10 names because the default threshold gives (int)(0.4 * 24) = 9 as the
			// low-health index, matching the general case in setup.
			s_powerDecalLastPipNames24 = new string[9 + 1];
			for (int i = 0; i < s_powerDecalLastPipNames24.Length; ++i)
			{
				// Counts down from the full pip number: entry 0 is pip 24 and entry 9 is pip 15.
				s_powerDecalLastPipNames24[i] = s_powerDecalLastPipPrefix + Functions.padZeroes(s_numPips - i, 2);
			}
		}

		private LivingThing Owner
		{
			get;
			set;
		}

		private float m_prevFraction = 1;
		private float m_fraction = 1;

		public HealthMeter(LivingThing owner)
		{
			Owner = owner;
			setup();
		}

		public void setup()
		{
			Map map = Owner.getMap();
			map.removeDecalImmediately(m_powerDecal);
			map.removeDecalImmediately(m_powerDecalLastPip);
			m_powerDecal = Decal.create(TextureHandle.NULL, Owner, Vector2.Zero, map);
			// The ring starts at scale zero, and update does nothing until onDamaged or scaleIn
			// grows it.
			m_powerDecal.setScale(0);
			m_powerDecal.ScaleModifier = Owner.m_lifeData.HealthMeterScale;
			m_powerDecal.DrawLayer = DrawLayer.DECAL_HIGH;
			map.AddDecal(m_powerDecal);

			m_powerDecalLastPip = Decal.create(TextureHandle.NULL, Owner, Vector2.Zero, map);
			m_powerDecalLastPip.ScaleModifier = Owner.m_lifeData.HealthMeterScale;
			m_powerDecalLastPip.DrawLayer = DrawLayer.DECAL_HIGH;
			map.AddDecal(m_powerDecalLastPip);

			m_powerDecal.setColor(new Color(Owner.m_lifeData.HealthMeterRed, Owner.m_lifeData.HealthMeterGreen, Owner.m_lifeData.HealthMeterBlue, Owner.m_lifeData.HealthMeterOpacity));

			m_fraction = Owner.getHealthFraction();

			if (Owner.m_lifeData.NumPips == s_numPips &&
				Owner.m_lifeData.PowerDecalPrefix == s_powerDecalPrefix &&
				Owner.m_lifeData.PowerDecalLastPipPrefix == s_powerDecalLastPipPrefix &&
				Owner.m_lifeData.LowHealthThreshold == s_lowHealthThreshold)
			{
				// skips some garbage collection
				m_powerDecalNames = s_powerDecalNames24;
				m_powerDecalLastPipNames = s_powerDecalLastPipNames24;
				return;
			}

			m_powerDecalNames = new string[Owner.m_lifeData.NumPips + 1];
			for (int i = 0; i < m_powerDecalNames.Length; ++i)
			{
				m_powerDecalNames[i] = Owner.m_lifeData.PowerDecalPrefix + Functions.padZeroes(i, 2);
			}

			int lowHealthIndex = (int)(Owner.m_lifeData.LowHealthThreshold * Owner.m_lifeData.NumPips);

			// Only steps at or below this index are looked up, because update reads this table
			// only while the fraction is under the threshold.
			m_powerDecalLastPipNames = new string[lowHealthIndex + 1];
			for (int i = 0; i < m_powerDecalLastPipNames.Length; ++i)
			{
				m_powerDecalLastPipNames[i] = Owner.m_lifeData.PowerDecalLastPipPrefix + Functions.padZeroes(Owner.m_lifeData.NumPips - i, 2);
			}
		}

		public void hide()
		{
			m_powerDecal.Visible = false;
			m_powerDecalLastPip.Visible = false;
		}

		public void show()
		{
			if (!ConfigOptions.ShowUIAnimations)
			{
				return;
			}
			m_powerDecal.Visible = true;
			m_powerDecalLastPip.Visible = true;
		}

		public void update(float elapsedSeconds)
		{
			if (m_powerDecal == null || m_powerDecal.getScale() <= 0)
			{
				return;
			}

			if (!ConfigOptions.ShowUIAnimations)
			{
				// Hiding does not stop the rest of the update, so the fraction keeps easing while
				// the ring is hidden.
				hide();
			}

			float fraction = Owner.getHealthFraction();
			fraction = Functions.clamp(fraction, 0, 1);
			float shift = Owner.m_lifeData.HealthMeterFalloffSpeed * elapsedSeconds;

			m_prevFraction = m_fraction;

			// Moves the shown fraction by at most shift per call: with a falloff speed of 0.5 and
			// 0.1 seconds elapsed, 1.0 heading toward 0.6 becomes 0.95.
			if (Math.Abs(fraction - m_fraction) <= shift)
			{
				m_fraction = fraction;
			}
			else
			{
				if (m_fraction < fraction)
				{
					m_fraction += shift;
				}
				else if (m_fraction > fraction)
				{
					m_fraction -= shift;
				}
			}
			int step = (int)(m_fraction * Owner.m_lifeData.NumPips);
			// Names are reversed so that full health uses name 00: with 24 pips, a fraction of
			// 0.95 gives step 22 and index 2.
			int index = Owner.m_lifeData.NumPips - step;
			string pipDecalName = m_powerDecalNames[index];
			m_powerDecal.setTexture(AssetManager.getTexture(pipDecalName));

			if (m_fraction < Owner.m_lifeData.LowHealthThreshold && m_fraction > 0)
			{
				pipDecalName = m_powerDecalLastPipNames[step];
				m_powerDecalLastPip.setTexture(AssetManager.getTexture(pipDecalName));
				m_powerDecalLastPip.setColor(Functions.setOpacity(Color.Red, Owner.m_lifeData.HealthMeterOpacity));
				float newScale = GUIFlasher.getCurrentValue(1f, 1.25f, 0.075f);
				m_powerDecalLastPip.setScale(newScale);
			}
			else
			{
				m_powerDecalLastPip.setColor(Color.Transparent);
			}

			// Only the frame that crosses up to full triggers onMeterFull, not every frame spent
			// at full.
			if (m_prevFraction < 1 && m_fraction >= 1)
			{
				onMeterFull();
			}
		}

		public void onDamaged()
		{
			if (Owner.getHealthFraction() < 1)
			{
				m_powerDecal.scaleOverDuration(1, 0.2f);
			}
		}

		public void onHealed()
		{
			if (Owner.getHealthFraction() >= 1)
			{
				onMeterFull();
			}
		}

		private void onMeterFull()
		{
			m_powerDecal.scaleOverDuration(0, 0.2f);
			m_powerDecalLastPip.setColor(Color.Transparent);
			// The shown fraction jumps straight to full instead of easing there in update.
			m_fraction = 1;
		}

		public void onDelete()
		{
			Owner.getMap().removeDecalImmediately(m_powerDecal);
			Owner.getMap().removeDecalImmediately(m_powerDecalLastPip);
		}
		public void scaleIn()
		{
			m_powerDecal.scaleOverDuration(1, 0.2f);
		}
		public void scaleOut()
		{
			m_powerDecal.scaleOverDuration(0, 0.2f);
		}

		public float getFraction()
		{
			return m_fraction;
		}
	}
}
