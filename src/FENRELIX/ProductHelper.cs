/*
 * Keeps named multipliers, each with an expiry in world time, and reports their combined product.
 * Adding a key again replaces its value and restarts its expiry. Expired entries still count
 * toward the product until cleanup removes them, and clear drops every entry at once.
 */
using System.Collections.Generic;

namespace FENRELIX
{
    public class ProductHelper
    {
        private class Variable
        {
            public float Value;
            public float ExpireTime;
        }

        private Dictionary<string, Variable> m_variables = new Dictionary<string, Variable>();
        private List<string> m_expired = new List<string>();

        public void addVariable(string key, float value, float duration)
        {
            Variable variable;
            if (!m_variables.TryGetValue(key, out variable))
            {
                variable = new Variable();
                m_variables[key] = variable;
            }
            variable.Value = value;
            variable.ExpireTime = World.getElapsedTime() + duration;
        }

        public float getVariableValue(string key)
        {
            Variable variable;
            if (m_variables.TryGetValue(key, out variable))
            {
                return variable.Value;
            }
            // A missing key returns 1, the neutral factor for a product.
            return 1f;
        }

        public float getCurrentValue()
        {
            // Example: values 2 and 0.5 give 1, and with no entries the product is 1.
            float product = 1f;
            foreach (Variable variable in m_variables.Values)
            {
                product *= variable.Value;
            }
            return product;
        }

        public void cleanup()
        {
            float now = World.getElapsedTime();
            // Keys are collected first because removing from a dictionary while enumerating it
            // throws. An entry expiring exactly now is kept, since the test is strict.
            foreach (KeyValuePair<string, Variable> pair in m_variables)
            {
                if (pair.Value.ExpireTime < now)
                {
                    m_expired.Add(pair.Key);
                }
            }
            for (int i = 0; i < m_expired.Count; i++)
            {
                m_variables.Remove(m_expired[i]);
            }
            m_expired.Clear();
        }

        public void clear()
        {
            m_variables.Clear();
        }
    }
}
