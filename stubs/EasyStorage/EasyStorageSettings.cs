// Stands in for EasyStorage's EasyStorageSettings (the library is not served). The file-system
// device shows no prompts, so there are no prompt strings to reset.
namespace EasyStorage
{
    public static class EasyStorageSettings
    {
        public static void ResetSaveDeviceStrings()
        {
        }
    }
}
