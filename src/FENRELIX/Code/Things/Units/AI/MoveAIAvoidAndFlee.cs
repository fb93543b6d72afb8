/*
 * Wanders on random headings, turns away from the first player unit when it is closer than 350,
 * and switches to flee mode once m_timeUntilFlee has passed since construction. Each update
 * projects one step of m_moveDistance along the heading. An invalid spot marks the unit blocked,
 * which suspends player avoidance until two time units after the last block.
 */
using System;
using FENRELIX.Code.Players;
using FENRELIX.Code.Combat;
using FENRELIX.Code.DataStructures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace FENRELIX.Code.Things.Units.AI
{
    public class MoveAIAvoidAndFlee : MoveAI
    {
        double m_angle;
        bool m_fleeMap;
        float m_startTime;
        float m_timeUntilFlee = 10;

        public MoveAIAvoidAndFlee(MoveAIData data, Map map, Unit owner) :
            base(data, map, owner)
        {
            m_startTime = World.getElapsedTime();
        }

        float m_nextTurnTime;

        bool m_blocked;
        float m_lastBlockedTime;

        public override void update()
        {
            base.update();
            if (!shouldMove(m_owner))
            {
                return;
            }
            if (!m_fleeMap)
            {
                // Outside flee mode the heading is re-rolled at random intervals between
                // RandomTurnIntervalMin and RandomTurnIntervalMax.
                if (World.isTimePast(m_nextTurnTime))
                {
                    m_angle = RandomMath.RandomDouble(Math.PI * 2);
                    m_nextTurnTime = World.getElapsedTime() + RandomMath.RandomFloat(m_data.RandomTurnIntervalMin, m_data.RandomTurnIntervalMax);
                }

                if (World.isTimePast(m_startTime + m_timeUntilFlee))
                {
                    m_fleeMap = true;
                }
            }
            Vector2 destination;
            if (!m_blocked)
            {
                //Update angle if near player
                PlayerUnit client = PlayerManager.getFirstPlayerUnit();
                var distSquared = Functions.distanceSqrd(m_owner, client);
                if (distSquared < Functions.sqr(350))
                {
                    var angleToPlayer = Functions.getAngle(m_owner, client);
                    m_angle = Functions.clampAngle(angleToPlayer + Math.PI);
                }
            }

            //Check to see if destination is blocked or not
            destination = m_owner.getLocation();
            destination = Functions.shift(destination, m_angle, m_moveDistance);
            if (m_owner.isDestinationValid(destination, true) != DestinationStatus.VALID)
            {
                //Head away from where we currently want to go
                m_blocked = true;
                m_lastBlockedTime = World.getElapsedTime();
                // Before fleeing, a blocked unit stops and zeroes the turn timer so a fresh
                // heading is rolled on the next update. In flee mode it rolls a new heading at
                // once and still moves this update.
                if (!m_fleeMap)
                {
                    m_owner.stopMoving();
                    m_nextTurnTime = 0;
                    return;
                }
                m_angle = RandomMath.RandomDouble(Math.PI * 2);
            }
            if (World.isTimePast(m_lastBlockedTime + 2))
            {
                m_blocked = false;
            }

            m_owner.moveInput(destination, m_data.SpeedFraction);
        }

        /// <summary>
        /// Always true, so this unit keeps moving with or without a target and while attacking.
        /// </summary>
        public override bool shouldMove(Unit unit)
        {
            return true;
        }
    }
}
