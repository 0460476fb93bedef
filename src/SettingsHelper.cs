namespace CombineWordDocuments4dots
{
    public static class SettingsHelper
    {
        /// <summary>
        /// When true, MergeWordDocuments merges at most six files.
        /// </summary>
        public static bool RenMove = false;
    }
}
