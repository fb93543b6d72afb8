/*
 * Shows a queue of icon-and-text popups floating above one unit, one at a time. The queue methods
 * create StatusFx entries, and their unique, low-priority and increment forms check the entry now
 * on screen and the waiting entries to avoid duplicates or to merge counts. update starts the next
 * entry once the current one has been shown for 1.25 seconds, which matches the default float time
 * of 1 plus fade time of 0.25. startNext builds the visual effect and its scale, float and fade
 * transforms, then records the entry as the current one.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FENRELIX.Code.GUI;

namespace FENRELIX.Code.Things
{
    public class UnitThoughtBubble
    {
        private Queue<StatusFx> m_queuedStatusFx = new Queue<StatusFx>();
        private StatusFx m_lastStatusFx;
        private Unit Owner { get; set; }

        public UnitThoughtBubble(Unit owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// When the last effect is older than 1.25 seconds this call starts the next one. If the
        /// queue is empty it clears the current entry, so later duplicate checks no longer see it.
        /// </summary>
        public void update(float elapsedSeconds)
        {
            if (m_lastStatusFx == null || World.isTimePast(m_lastStatusFx.SpawnTime + 1.25f))
                startNext();
        }

        #region Queue
        public StatusFx queue(string iconName)
        {
            return queue(iconName, null, 1f);
        }

        public StatusFx queue(string iconName, string text, float scale)
        {
            return queue(iconName, text, null, 0, scale, 1f, 0.25f);
        }

        public StatusFx queue(string iconName, string text, string pluralText, int count, float scale, float floatTime, float fadeTime)
        {
            // Returns null and queues nothing when the icon is missing or UI animations are turned
            // off.
            if (iconName == null || !ConfigOptions.ShowUIAnimations)
                return null;

            var statusFx = new StatusFx();
            statusFx.IconName = iconName;
            statusFx.Count = count;
            statusFx.Text = text;
            statusFx.PluralText = pluralText;
            statusFx.Scale = scale;
            statusFx.FloatTime = floatTime;
            statusFx.FadeTime = fadeTime;
            m_queuedStatusFx.Enqueue(statusFx);
            return statusFx;
        }
        #endregion

        #region QueueUnique
        public void queueUnique(string iconName)
        {
            queueUnique(iconName, null, 1f);
        }

        /// <summary>
        /// Queues only when nothing is showing and nothing is waiting, so this call never delays
        /// other popups.
        /// </summary>
        public StatusFx lowPriority(string iconName, string text, float scale)
        {
            if (m_lastStatusFx != null || m_queuedStatusFx.Count > 0)
                return null;
            return queueUnique(iconName, text, scale);
        }

        public StatusFx lowPriority(string iconName, string iconText, string text, float scale)
        {
            if (m_lastStatusFx != null || m_queuedStatusFx.Count > 0)
                return null;
            var fx = queueUnique(iconName, text, scale);
            if (fx != null)
                fx.IconText = iconText;
            return fx;
        }

        /// <summary>
        /// Uniqueness is judged by icon name alone; the text is ignored.
        /// </summary>
        public StatusFx queueUnique(string iconName, string text, float scale)
        {
            if (iconName == null)
                return null;

            // Skip adding if we just added this
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName)
                return null;

            foreach (var statusFx in m_queuedStatusFx)
                if (statusFx.IconName == iconName)
                    return null;

            return queue(iconName, text, scale);
        }

        /// <summary>
        /// Allowed when the current popup has the same icon, so the count can merge into it, or
        /// when the bubble is idle. In all other cases it returns null.
        /// </summary>
        public StatusFx incrementUniqueLowPriority(string iconName, string text, string pluralText, int count, float scale)
        {
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName)
                return incrementUnique(iconName, text, pluralText, count, scale);
            if (m_lastStatusFx == null && m_queuedStatusFx.Count == 0)
                return incrementUnique(iconName, text, pluralText, count, scale);
            return null;
        }

        public StatusFx incrementUnique(string iconName, string text, string pluralText, int count, float scale)
        {
            return incrementUnique(iconName, text, pluralText, count, scale, 1f, 0.25f);
        }

        /// <summary>
        /// When the current popup has the same icon and text, the count is added to it and its text
        /// is rebuilt in place. For example, a current "+2" entry given count 3 becomes "+5"
        /// followed by PluralText. A waiting entry with the same icon makes the call return null
        /// without merging.
        /// </summary>
        public StatusFx incrementUnique(string iconName, string text, string pluralText, int count, float scale, float floatTime, float fadeTime)
        {
            if (iconName == null)
                return null;

            // Increment this if we just added it
            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName && m_lastStatusFx.Text == text)
            {
                m_lastStatusFx.Count += count;
                m_lastStatusFx.setupText();
                return m_lastStatusFx;
            }

            foreach (var statusFx in m_queuedStatusFx)
                if (statusFx.IconName == iconName)
                    return null;

            return queue(iconName, text, pluralText, count, scale, floatTime, fadeTime);
        }
        #endregion

        #region Immediate
        /// <summary>
        /// clear only drops the references; an effect already spawned is left as it is. Because the
        /// current entry becomes null, the next update starts this entry at once.
        /// </summary>
        public void immediate(string iconName, string text, float scale, float floatTime, float fadeTime)
        {
            clear();
            queue(iconName, text, null, 0, scale, floatTime, fadeTime);
        }

        /// <summary>
        /// Unlike queueUnique, this matches on both icon and text.
        /// </summary>
        public void immediateUnique(string iconName, string text, float scale, float floatTime, float fadeTime)
        {
            if (iconName == null)
                return;

            if (m_lastStatusFx != null && m_lastStatusFx.IconName == iconName && m_lastStatusFx.Text == text)
                return;

            foreach (var statusFx in m_queuedStatusFx)
                if (statusFx.IconName == iconName && statusFx.Text == text)
                    return;

            immediate(iconName, text, scale, floatTime, fadeTime);
        }
        #endregion

        public void clear()
        {
            m_queuedStatusFx.Clear();
            m_lastStatusFx = null;
        }

        private void startNext()
        {
            m_lastStatusFx = null;
            if (m_queuedStatusFx.Count == 0)
                return;

            var next = m_queuedStatusFx.Dequeue();
            var fx = TextVisualFx.create(next.IconName, Owner, 0f, Owner.getMap());
            fx.DrawLayer = DrawLayer.OVERLAY;
            // Places the icon 40 units above the owner's overhead offset, corrected by the owner's
            // own OffsetZ.
            fx.AttachOffsetZ = Owner.getData().m_thingData.OverheadOffset + 40f;
            if (Owner.getData().m_thingData != null)
                fx.AttachOffsetZ -= Owner.getData().m_thingData.OffsetZ;

            // The icon grows from scale 0 to its target scale over 0.15 seconds and rises 40 more
            // units over the whole float and fade time. It fades in over FloatTime and then fades
            // out over FadeTime through the chained transform.
            float floatTime = next.FloatTime + next.FadeTime;
            fx.Scale = 0f;
            fx.addTransform(ScaleTransform.create(fx, next.Scale, 0.15f));
            fx.addTransform(FloatTransform.create(fx, fx.AttachOffsetZ + 40f, floatTime));
            var grow = FadeTransform.create(fx, 1f, next.FloatTime);
            fx.addTransform(grow);
            var shrink = FadeTransform.create(fx, 0f, next.FadeTime);
            grow.chainTo(shrink);

            World.getMap().addVisualFx(fx);

            next.SpawnTime = World.getElapsedTime();
            if (next.Text != null)
            {
                // Puts the text just right of the icon: for a 32-pixel-wide texture at scale 2 the
                // offset is 32 × 0.5 × 2 + 8 = 40. TextScale is the inverse of the icon scale, 0.5
                // in that case.
                float offset = (fx.getTexture().Width * 0.5f) * next.Scale + 8f;
                fx.TextScale = 1f / next.Scale;
                fx.Text.Offset = new Vector2(offset, 0f);
                fx.Text.setFont(FENRELIX.Code.GUI.Fonts.THOUGHT_BUBBLE);
                fx.Text.setTextColor(next.TextColor);
                fx.Text.setOutlineColor(next.TextOutlineColor);
                fx.Text.OutlineThickness = 2f;
                fx.Text.setJustification(Justification.LEFT);
                fx.Text.centerVertically();
                fx.Text.UseWorldLocation = true;
                fx.DrawLayer = DrawLayer.OVERLAY;
            }

            if (next.IconText != null)
            {
                fx.IconText.setFont(FENRELIX.Code.GUI.Fonts.SMALL_LETTERS);
                fx.IconText.setTextColor(Color.Black);
                fx.IconText.setJustification(Justification.CENTER);
                fx.IconText.centerVertically();
                fx.IconText.UseWorldLocation = true;
                fx.DrawLayer = DrawLayer.OVERLAY;
            }

            // Fx must be set before setupText, which does nothing while Fx is null.
            m_lastStatusFx = next;
            m_lastStatusFx.Fx = fx;
            m_lastStatusFx.setupText();
        }

        /// <summary>
        /// One queued or showing popup. The defaults set here are overwritten by the full queue
        /// overload, which sets every timing value.
        /// </summary>
        public class StatusFx
        {
            public string IconName { get; set; }
            public string IconText { get; set; }
            public string Text { get; set; }
            public string PluralText { get; set; }
            public int Count { get; set; }
            public float Scale { get; set; }
            public Color TextColor { get; set; }
            public Color TextOutlineColor { get; set; }
            public float SpawnTime { get; set; }
            public float FloatTime { get; set; }
            public float FadeTime { get; set; }
            public TextVisualFx Fx { get; set; }

            public StatusFx()
            {
                FloatTime = 1f;
                FadeTime = 0.25f;
                TextColor = new Color(0, 122, 239);
                TextOutlineColor = Color.White;
            }

            /// <summary>
            /// A count of 0 shows Text as it is, a count of 1 shows "+1" and Text, and any other
            /// count, including a negative one, shows "+", the number and PluralText.
            /// </summary>
            public void setupText()
            {
                if (Fx == null || Text == null)
                    return;
                if (Count == 0)
                    Fx.Text.setText(Text);
                else if (Count == 1)
                {
                    Fx.Text.setText("+");
                    Fx.Text.addNumber(Count);
                    Fx.Text.addText(" " + Text);
                }
                else
                {
                    Fx.Text.setText("+");
                    Fx.Text.addNumber(Count);
                    Fx.Text.addText(" " + PluralText);
                }
                if (IconText != null)
                    Fx.IconText.setText(IconText);
            }
        }
    }
}
