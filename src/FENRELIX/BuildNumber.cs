namespace FENRELIX
{
    public static class BuildNumber
    {
        public static string GetBuildString()
        {
            return "v" + typeof(BuildNumber).Assembly.GetName().Version.ToString();
        }
    }
}
