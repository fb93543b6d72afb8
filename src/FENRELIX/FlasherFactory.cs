/*
 * Hands out Flasher objects from a shared pool that is registered with PoolManager, each
 * initialised with a colour and a GUIFlasher type, which defaults to PULSE.
 */
using Microsoft.Xna.Framework;
using FENRELIX.Code.Things;

namespace FENRELIX
{
    public static class FlasherFactory
    {
        static Pool<Flasher> s_pool;

        public static void init()
        {
            s_pool = new Pool<Flasher>(64, (Pool<Flasher> p) => { return new Flasher(p); });
            PoolManager.add(s_pool);
        }

        public static Flasher create(Color color)
        {
            return create(color, GUIFlasher.Type.PULSE);
        }

        public static Flasher create(Color color, GUIFlasher.Type type)
        {
            // init must have run first, because until then s_pool is null and this line throws.
            Flasher flasher = s_pool.Fetch();
            flasher.init(color, type);
            return flasher;
        }
    }
}
