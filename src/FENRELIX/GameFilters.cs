/*
 * Finds the nearest unit, projectile, obstacle or spawn point to a unit or a location. Each query
 * scans a manager's collection once, compares squared distances so no square root is needed, and
 * keeps the best candidate so far. Unit queries add team, attack, line-of-sight and filter checks.
 * When nothing qualifies, a query returns null, or NO_UNIT for the handle variant. The optional
 * tryFirst candidate is tested before the scan and seeds the minimum, so a scanned unit must be
 * strictly closer to replace it; ties go to tryFirst.
 */
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using FENRELIX.Code.Combat;
using Microsoft.Xna.Framework;
using System;

namespace FENRELIX {
    public class GameFilters {
        /// <summary>
        /// Returns the nearest living-or-scanned enemy that unit can attack. tryFirst must be
        /// alive, on another team and attackable to seed the search.
        /// </summary>
        public static Unit getClosestAttackableEnemy(Unit unit, Unit tryFirst) {
            double minDistance = double.MaxValue;
            Unit closestEnemy = null;

            if (tryFirst!=null  && tryFirst.isAlive()) {
                double tryFirstDist = Functions.distanceSqrd(tryFirst.getLocation(), unit.getLocation());
                if (!tryFirst.hasSameTeam(unit) && tryFirstDist < minDistance && unit.canAttack(tryFirst)) {
                    minDistance = tryFirstDist;
                    closestEnemy = tryFirst;
                }
            }

            // tryFirst is skipped here because it was already judged above with its own team
            // check.
            foreach (Unit enemy in UnitManager.getUnfriendlyUnits(unit)) {
                double distance = Functions.distanceSqrd(enemy.getLocation(), unit.getLocation());
                if (!enemy.Equals(tryFirst) && distance < minDistance && unit.canAttack(enemy)) {
                    minDistance = distance;
                    closestEnemy = enemy;
                }
            }

            return closestEnemy;
        }
        /// <summary>
        /// tryFirst is checked for life, the ignore list, range and line of sight, but not against
        /// allegiance. It can win even when it is outside the allegiance set scanned below.
        /// </summary>
        public static UnitManager.UnitHandle getClosestUnitWithLoS(Thing thing, Unit allegianceTest, Allegiance allegiance, Unit tryFirst, System.Collections.Generic.List<LivingThing> ignores, float maxRange) {
            // Comparing squared values avoids a square root. With maxRange 10 the bound is 100: a
            // unit 9 away (81) is accepted, and one exactly 10 away (100) fails the strict test.
            double minDist = Functions.sqr(maxRange);
            Unit closest = null;

            // ignores must not be null, because Contains is called on it here and in the loop.
            if(tryFirst != null && tryFirst.isAlive() && !ignores.Contains(tryFirst)) {
                double unitDist = Functions.distanceSqrd(tryFirst.getLocation(), thing.getLocation());
                if(unitDist < minDist && thing.hasLineOfSight(tryFirst)) {
                    minDist = unitDist;
                    closest = tryFirst;
                }
            }

            foreach(Unit unit in UnitManager.getByAllegiance(allegianceTest, allegiance)) {
                if(!ignores.Contains(unit)) {
                    double unitDist = Functions.distanceSqrd(unit.getLocation(), thing.getLocation());
                    if(unitDist < minDist && thing.hasLineOfSight(unit)) {
                        minDist = unitDist;
                        closest = unit;
                    }
                }
            }
            // Wraps the winner by Id instead of returning the Unit itself, with NO_UNIT meaning no
            // unit was in range with line of sight.
            UnitManager.UnitHandle uh;
            if (closest == null) {
                uh = UnitManager.UnitHandle.NO_UNIT;
            } else {
                uh = new UnitManager.UnitHandle(closest.Id);
            }
           
            return uh;
        }
        public static Unit getClosestAllyWithLoS(Unit unit) {
            double minDistance = double.MaxValue;
            Unit closestAlly = null;

            foreach (Unit ally in UnitManager.getFriendlyUnits(unit)) {
                double distance = Functions.distanceSqrd(ally.getLocation(), unit.getLocation());
                // The caller's own unit is excluded, so a lone unit gets null. Line of sight is
                // tested after the distance test, so it only runs for units that would improve the
                // result.
                if (!ally.Equals(unit) && distance < minDistance && unit.hasLineOfSight(ally)) {
                    minDistance = distance;
                    closestAlly = ally;
                }
            }

            return closestAlly;
        }
        public static Unit getClosestUnit(Vector2 location) {
            double minDistance = double.MaxValue;
            Unit closestUnit = null;

            foreach (Unit unit in UnitManager.getAll()) {
                double distance = Functions.distanceSqrd(unit.getLocation(), location);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestUnit = unit;
                }
            }

            return closestUnit;
        }
        public static Unit getClosestEnemy(Unit unit) {
            // The default filter ignores the caller itself and allows disarmed targets. Every
            // other setting comes from ThingFilter.create().
            ThingFilter tf = ThingFilter.create();
            tf.IgnoreUnit = unit;
            tf.IgnoreFriends = true;
            tf.IgnoreDisarmed = false;
            return getClosestEnemy(unit, tf);
        }
        public static Unit getClosestEnemy(Unit unit, ThingFilter thingFilter) {
            // Only this overload guards against a null unit; the others would dereference it.
            if (unit==null) {
                return null;
            }
            double minDistance = double.MaxValue;
            Unit closestEnemy = null;
            // MaxDistance is squared to match distanceSqrd. Unlike the other queries, the range
            // test here uses <=, so a unit exactly at MaxDistance is kept.
            float maxDist = Functions.sqr(thingFilter.MaxDistance);

            foreach (Unit enemy in UnitManager.getByAllegiance(unit, thingFilter.Allegiance)) {
                if (enemy != thingFilter.IgnoreUnit) {
                    if (!thingFilter.IgnoreDisarmed || enemy.canAttack()) {
                        if (!thingFilter.RequireOnCamera || enemy.isOnCamera()) {
                            if (!thingFilter.RequireTargetable || enemy.isTargetable()) {
                                double distance = Functions.distanceSqrd(enemy.getLocation(), unit.getLocation());
                                if (distance <= maxDist && enemy.getZLocation() <= thingFilter.MaxZ) {
                                    // The angular work runs only when it can change the outcome: a
                                    // facing bonus other than 1, or an arc narrower than a full
                                    // turn.
                                    if (thingFilter.FacingBonus != 1f || thingFilter.MaxArcDistance < (2 * Math.PI)) {
                                        double angle = 0;
                                        if (thingFilter.UseCustomAngle) {
                                            angle = thingFilter.CustomAngle;
                                        } else {
                                            // Without a custom angle, the arc is measured from the
                                            // unit's own facing.
                                            angle = unit.getAngle();
                                        }
                                        double enemyAngle = Functions.getAngle(unit, enemy);
                                        double arcDist = Functions.arcDistance(angle, enemyAngle);
                                        if (arcDist > thingFilter.MaxArcDistance) {
                                            continue;
                                        }
                                        // apply facing bonus. What this should do is make a spherical
                                        // cone, shaded by distance * facing bonus, where facingbonus
                                        // of 1 treats a 360 radian cone and arcdist is a ratio of
                                        // facing bonus. Distance dominates the decision, but an angle bonus
                                        // means things more in the angle is more attractive.
                                        double facingRatio = arcDist / Math.PI;
                                        // The score scales the squared distance. With FacingBonus
                                        // 1 and arcDist π/2, the ratio is 0.5 and the score is
                                        // 1.5, so a squared distance of 100 ranks as 150 against
                                        // straight-ahead targets.
                                        double facingScore = 1 + facingRatio * thingFilter.FacingBonus;
                                        distance *= facingScore;
                                    }
                                    // Using <= means a later unit with an equal score replaces an
                                    // earlier one. This is the reverse of the tie rule in the
                                    // other queries.
                                    if(distance <= minDistance) {
                                        // This line-of-sight test is the costliest check, so it
                                        // runs last, only for a candidate that would win. A
                                        // candidate that fails it leaves the minimum unchanged, so
                                        // a farther visible unit can still be chosen.
                                        if (!thingFilter.RequiresInvulnerableLoS || unit.hasLineOfSight(unit.getLocation(), enemy, true)) {
                                            minDistance = distance;
                                            closestEnemy = enemy;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return closestEnemy;
        }
        /// <summary>
        /// Scans getEnemyUnits rather than units hostile to thing, so the result does not depend on
        /// thing's team. It uses the distanceSqrd overload that takes the two objects directly.
        /// </summary>
        public static Unit getClosestEnemy(Thing thing) {
            double minDistance = double.MaxValue;
            Unit closestEnemy = null;

            foreach (Unit enemy in UnitManager.getEnemyUnits()) {
                double distance = Functions.distanceSqrd(enemy, thing);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestEnemy = enemy;
                }
            }

            return closestEnemy;
        }
        /// <summary>
        /// Same scan as the Thing overload of getClosestEnemy, over getPlayerUnits. The first of
        /// several equally close units wins.
        /// </summary>
        public static Unit getClosestPlayerUnit(Thing thing) {
            double minDistance = double.MaxValue;
            Unit closestPlayerUnit = null;

            foreach (Unit playerUnit in UnitManager.getPlayerUnits()) {
                double distance = Functions.distanceSqrd(playerUnit, thing);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestPlayerUnit = playerUnit;
                }
            }

            return closestPlayerUnit;
        }
        /// <summary>
        /// Matches purely on position; no team, life or range test is applied.
        /// </summary>
        public static Projectile getClosestProjectile(Vector2 location) {
            double minDistance = double.MaxValue;
            Projectile closestProjectile = null;

            foreach (Projectile projectile in ProjectileManager.getAll()) {
                double distance = Functions.distanceSqrd(projectile.getLocation(), location);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestProjectile = projectile;
                }
            }

            return closestProjectile;
        }

        public static Obstacle getClosestObstacle(Vector2 location) {
            double minDistance = double.MaxValue;
            Obstacle closestObstacle = null;

            // Only obstacles in the UPDATE set are considered; obstacles outside that set are
            // never returned.
            foreach (Obstacle obstacle in ObstacleManager.get(ObstacleManager.ObstacleSet.UPDATE)) {
                double distance = Functions.distanceSqrd(obstacle.getLocation(), location);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestObstacle = obstacle;
                }
            }

            return closestObstacle;
        }

        /// <summary>
        /// Returns null when SpawnPointManager holds no spawn points; otherwise it returns the
        /// first nearest one in scan order.
        /// </summary>
        public static SpawnPoint getClosestSpawnPoint(Vector2 location) {
            double minDistance = double.MaxValue;
            SpawnPoint closestSpawnPoint = null;

            foreach (SpawnPoint spawnPoint in SpawnPointManager.getAll()) {
                double distance = Functions.distanceSqrd(spawnPoint.getLocation(), location);
                if (distance < minDistance) {
                    minDistance = distance;
                    closestSpawnPoint = spawnPoint;
                }
            }

            return closestSpawnPoint;
        }
    }
}
