/*
 * Builds a tree of nested timing probes from Stopwatch timestamps. Init must run first. In each
 * Begin/End pair, Begin pushes the open probe and opens a new one. End stamps the new probe and
 * links it as the first child of the popped parent, so children end up in reverse order of
 * completion. The outermost End leaves that root as current, and PrintIf tests it against a
 * millisecond threshold. Init also clears current, so the next Begin starts a fresh tree instead
 * of nesting under the old root. Every call compiles away unless PROFILER is defined.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace FENRELIX
{
    public static class Profiler
    {
        private class Probe
        {
            public string name;
            public long start, end;

            public Probe child, sibling;

            public Probe(string name, long start)
            {
                this.name = name;
                this.start = start;
            }

            public void Print(int level, long totalTime)
            {
                long time = end - start;
                // The root is called with totalTime 0 and counts as 100%. Each child is measured
                // against its parent's time, and one under 1% is skipped together with its whole
                // subtree.
                double percentFrame = totalTime != 0 ? (double)time / totalTime : 1;

                if (percentFrame < .01)
                {
                    return;
                }

                float ms = (time * 1000.0f) / Stopwatch.Frequency;

                string text = string.Format("{0,-20} {1,8:0.00} ms {2,5:0.00%}", name, ms, percentFrame);

                for (Probe child = this.child; child != null; child = child.sibling)
                {
                    child.Print(level + 1, time);
                }
            }
        }

        static Stack<Probe> callStack;
        static Probe current;

        [Conditional("PROFILER")]
        public static void Init()
        {
            current = null;
            callStack = new Stack<Probe>();
        }

        [Conditional("PROFILER")]
        public static void Begin(string name)
        {
            if (current != null)
            {
                callStack.Push(current);
            }

            current = new Probe(name, Stopwatch.GetTimestamp());
        }

        [Conditional("PROFILER")]
        public static void End()
        {
            current.end = Stopwatch.GetTimestamp();

            if (callStack.Count == 0)
            {
                return;
            }

            Probe parent = callStack.Pop();
            current.sibling = parent.child;
            parent.child = current;
            current = parent;
        }

        [Conditional("PROFILER")]
        public static void PrintIf(float msThreshold)
        {
            if (((current.end - current.start) * 1000.0f) / Stopwatch.Frequency > msThreshold)
            {
                current.Print(0, 0);
            }
        }
    }
}
