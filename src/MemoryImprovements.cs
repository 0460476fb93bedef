using System;

namespace CombineWordDocuments4dots
{
    /// <summary>
    /// Holds the one running Word, late-bound, for WordHelper's phases.
    /// </summary>
    public static class MemoryImprovements
    {
        public static object oWord;

        /// <summary>
        /// Starts Word when none is running and keeps the one that runs.
        /// </summary>
        public static void StartWord()
        {
            if (oWord == null)
                oWord = Microsoft.VisualBasic.Interaction.CreateObject("Word.Application");
        }

        /// <summary>
        /// Frees the Word objects that the last phase left behind; Word itself stays up.
        /// </summary>
        public static void ReleaseCOM()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Quits Word and forgets it, so the next StartWord starts a new one.
        /// </summary>
        public static void CloseWord()
        {
            if (oWord == null)
                return;
            oWord.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, oWord, null);
            oWord = null;
        }
    }
}
