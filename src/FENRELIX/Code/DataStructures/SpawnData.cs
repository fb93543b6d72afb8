/*
 * Holds one spawn entry (a name, a count and an attempt limit) that can be cloned with its count
 * scaled, and written to or read from versioned save data.
 */
namespace FENRELIX.Code.DataStructures
{
    public class SpawnData
    {
        private const int VERSION = 2;

        public string m_name;
        public int m_num = 1;
        public int m_maxAttempts = 100;

        public SpawnData clone(float scale)
        {
            SpawnData data = new SpawnData();
            data.m_name = this.m_name;
            // The count is truncated after scaling, so 5 at scale 1.5 gives 7, and 5 at scale 0.1
            // gives 0.
            data.m_num = (int)(this.m_num * scale);
            data.m_maxAttempts = this.m_maxAttempts;
            return data;
        }


        public void save(ISaveData saveData)
        {
            saveData.saveInt(VERSION);
            saveData.saveString(m_name);
            saveData.saveInt(m_num);
            saveData.saveInt(m_maxAttempts);
        }

        public void load(ILoadData loadData)
        {
            int version = loadData.loadInt();
            if (version >= 1)
            {
                m_name = loadData.loadString();
                m_num = loadData.loadInt();
            }
            // Version 1 data carries no attempt limit, so m_maxAttempts keeps its default of 100.
            if (version >= 2)
            {
                m_maxAttempts = loadData.loadInt();
            }
        }
    }
}
