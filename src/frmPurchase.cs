namespace CombineWordDocuments4dots
{
    public class frmPurchase
    {
        /// <summary>
        /// True while no purchase is recorded: MergeWordDocuments then merges at most six files.
        /// </summary>
        public static bool RenMove = true;
    }
}
