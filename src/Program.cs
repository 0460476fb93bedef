using System;
using System.Data;
using System.IO;

namespace CombineWordDocuments4dots
{
    static class Program
    {
        /// <summary>
        /// args[0] is the output file; the rest are the documents to merge, in order.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: WordMerge.exe OUTPUT [DOCUMENT ...]");
                return;
            }

            DataTable table = new DataTable();
            table.Columns.Add("fullname");
            for (int i = 1; i < args.Length; i++)
                table.Rows.Add(Path.GetFullPath(args[i]));

            WordHelper.MergeWordDocuments(table, Path.GetFullPath(args[0]));
            MemoryImprovements.CloseWord();
        }
    }
}
