/*
 * Owns every active damage field. A static pool supplies instances, create fetches and initialises
 * one, and add queues it. update moves queued fields into the live list, updates each one and
 * disposes those that report DEAD. init must run before create so that the pool exists, and a
 * created field is neither updated nor drawn until it has been passed to add.
 */
using System.Collections.Generic;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Combat;
using FENRELIX.Code.Helpers;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.Things
{
    public class DamageFieldManager : ThingManager
    {


        #region Protected Fields

        static Pool<DamageField> s_pool;

        private static List<DamageField> m_damageFields = new List<DamageField>();

        static List<DamageField> s_toAdd = new List<DamageField>();
        static List<DamageField> s_toDelete = new List<DamageField>();
        #endregion //Protected Fields

        #region Public Methods


        public static void init()
        {
            // The factory passes the pool into each field, so the field's Dispose can return it to
            // this pool.
            s_pool = new Pool<DamageField>(30, p => new DamageField(p));
            PoolManager.add(s_pool);
        }

        public static DamageField create(DamageFieldData data, Thing attachedTo, Weapon firedBy, Map map)
        {
            var field = s_pool.Fetch();
            field.init(data, attachedTo, firedBy, map);
            return field;
        }

        public static DamageField create(DamageFieldData data, Vector2 location, Weapon firedBy, Map map, int damage)
        {
            var field = s_pool.Fetch();
            field.init(data, location, firedBy, map);
            field.setSourceDamage(damage);

            // find out how big it can be
            var area = field.getArea();

            int low = 0;
            int high = (int)(data.Radius * 2);
            int middle = high / 2;

            using (var terrainTiles = GridManager.getTerrainTiles(area))
            {
                // Binary search for the largest square, centred on the location, that is still
                // wholly on terrain. For example, with a radius of 8 and every size fitting, high
                // starts at 16, middle goes 8, 12, 14, 15, low ends at 16, and the radius becomes
                // 7.5.
                while (low < high)
                {
                    middle = low + (high - low) / 2;

                    area.Width = middle;
                    area.Height = middle;
                    area.X = (int)(location.X - middle / 2);
                    area.Y = (int)(location.Y - middle / 2);
                    if (DamageField.isOnTerrain(area, terrainTiles))
                    {
                        low = middle + 1;
                    }
                    else
                    {
                        high = middle - 1;
                    }
                }
                // The radius comes from the last square tested, whether or not that square fitted.
                field.setRadius(middle / 2f);
            }
            return field;
        }

        public override void update(float ticksPerSecond)
        {
            foreach (var field in s_toAdd)
            {
                m_damageFields.Add(field);
            }
            s_toAdd.Clear();

            // Dead fields are collected here and removed after the loop, because removing from
            // m_damageFields while iterating over it would throw.
            foreach (var field in m_damageFields)
            {
                if (field.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    s_toDelete.Add(field);
                }
            }
            cleanupDamageFields();
        }

        void cleanupDamageFields()
        {
            foreach (var field in s_toDelete)
            {
                remove(field);
            }
            s_toDelete.Clear();
        }

        public override void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            foreach (var field in m_damageFields)
            {
                if (field.shouldDraw())
                {
                    drawLists[(int)field.DrawLayer].Add(field);
                }
            }
        }

        public static void add(DamageField damageField)
        {
            s_toAdd.Add(damageField);
        }

        static void remove(DamageField damageField)
        {
            m_damageFields.Remove(damageField);
            // Disposing the field also returns it to the pool.
            damageField.Dispose();
        }

        public override void reset()
        {
            // Live fields are disposed through the same deletion path used for dead ones.
            s_toDelete.AddList(m_damageFields);
            cleanupDamageFields();
            m_damageFields.Clear();
        }

        public static List<DamageField> getAll()
        {
            return m_damageFields;
        }





        #endregion //Public Methods

        #region Protected Methods




        #endregion //Protected Methods
    }
}
