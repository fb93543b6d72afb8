
/*
 * Bundles the arguments for loading a package: its name, a CMID, an optional callback taking a
 * string, and a flag marking that callback as slow.
 */
namespace FENRELIX.Code.GUI
{
    public sealed class PackageLoadParams
    {
        public string Name
        {
            get;
            set;
        }

        public CMID Cmid
        {
            get;
            set;
        }

        public System.Action<string> Callback
        {
            get;
            set;
        }

        public bool IsCallbackSlow
        {
            get;
            set;
        }

        /// <summary>
        /// The shorter constructors chain to the four-argument one, defaulting to a null callback
        /// and a false slow flag.
        /// </summary>
        public PackageLoadParams(string name, CMID id) : this(name, id, null, false)
        {
        }

        public PackageLoadParams(string name, CMID id, System.Action<string> callback) : this(name, id, callback, false)
        {
        }

        public PackageLoadParams(string name, CMID id, System.Action<string> callback, bool isSlow)
        {
            Name = name;
            Cmid = id;
            Callback = callback;
            IsCallbackSlow = isSlow;
        }
    }
}
