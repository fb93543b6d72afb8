/*
 * Pairs a hint text with the flag set and flag it belongs to; all three are fixed in the
 * constructor and are read-only outside the class.
 */
namespace FENRELIX.Code.DataStructures
{
    public class HintTextData
    {
        public HintTextData(ProgressManager.FlagSet flagSet, string flag, string hintText)
        {
            FlagSet = flagSet;
            Flag = flag;
            HintText = hintText;
        }

        public ProgressManager.FlagSet FlagSet { get; private set; }

        public string Flag { get; private set; }

        public string HintText { get; private set; }
    }
}
