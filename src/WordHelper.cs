/*
 * Merges the documents listed in a DataTable into one Word document by driving Word through
 * late-bound COM calls and the Windows clipboard. A blank document is first saved under a GUID
 * file name beside the requested output. Then, for each file, the source body is copied, the
 * output is reopened, the clipboard is pasted and the output is saved again. Header and footer
 * passes then copy from the source's first section into only the output sections that file added,
 * tracked through cnt and sectionCount. The saved file, not a live object, carries the result
 * between phases, and at the end it replaces the requested output path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CombineWordDocuments4dots
{
    /// <summary>
    /// Holds only the static merge routine and keeps no instance state; everything shared between
    /// phases lives in MemoryImprovements.oWord, the clipboard and the output file on disk.
    /// </summary>
    public class WordHelper
    {
        /// <summary>
        /// Merges the files named in the fullname column of dt, in row order, into outputFilepath.
        /// The call blocks throughout, with fixed pauses of 200 to 1070 ms between many steps, and
        /// it uses System.Windows.Forms.Clipboard, which needs an STA thread. An empty table skips
        /// the loop, so the blank document created first becomes the output. An exception from a
        /// call outside the try blocks propagates and leaves the GUID-named file in the output
        /// folder, because the final move is never reached.
        /// </summary>
        public static void MergeWordDocuments(DataTable dt, string outputFilepath)
        {
            // Empties the clipboard before any Word work starts; each copy step below clears it
            // again just before its own Copy call.
            Clipboard.Clear();
            // missing and id are boxed once and passed unchanged wherever the members named by
            // StringTable.Get(23548) and StringTable.Get(23565) are called; the footer source and
            // footer ranges are also given missing.
            object missing = 0;
            object id = 6;
            // The paths are copied out of dt before Word work begins, so the table is not read
            // again afterward; a row whose fullname is DBNull becomes an empty string here.
            List<string> filename = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                filename.Add(dt.Rows[i]["fullname"].ToString());

            }

            // ReleaseCOM runs before the first StartWord as well, so the method opens with the
            // same ReleaseCOM then StartWord sequence that begins every later phase.
            MemoryImprovements.ReleaseCOM();
            string originalOutput = outputFilepath;
            // The merge writes to a sibling file named by a new GUID with the output's extension,
            // so out\merged.docx becomes out\<guid>.docx. The requested path is kept in
            // originalOutput and replaced only at the very end, so an existing file there survives
            // until the merge completes.
            outputFilepath = Path.Combine(Path.GetDirectoryName(outputFilepath), Guid.NewGuid().ToString() +
                Path.GetExtension(outputFilepath));

            //Start Word and create a new document, add all the parts
            MemoryImprovements.StartWord();
            // Documents.Add with no arguments creates the blank merge target. Word's
            // application-level Selection follows the active document, which is why this phase and
            // every later one makes Word visible and activates the document it wants before
            // fetching Selection.
            object oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
            BindingFlags.GetProperty | BindingFlags.InvokeMethod, null, MemoryImprovements.oWord, null);
            object oDoc = oDocs.GetType().InvokeMember("Add",
            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
            null, oDocs, null);
            System.Threading.Thread.Sleep(200);
            MemoryImprovements.oWord.GetType().InvokeMember("Visible",
            BindingFlags.SetProperty,
            null, MemoryImprovements.oWord, new object[] { true });
            System.Threading.Thread.Sleep(200);
            MemoryImprovements.oWord.GetType().InvokeMember("Activate",
            BindingFlags.InvokeMethod,
            null, MemoryImprovements.oWord, null);
            System.Threading.Thread.Sleep(200);
            oDoc.GetType().InvokeMember("Activate",
            BindingFlags.InvokeMethod,
            null, oDoc, null);
            System.Threading.Thread.Sleep(200);
            // Saving at once creates the GUID file on disk. Every later phase reopens
            // outputFilepath rather than keeping oDoc, so this save is what the first paste phase
            // opens.
            oDoc.GetType().InvokeMember("SaveAs", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
            null, oDoc, new object[] { outputFilepath });

            object selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection", BindingFlags.InvokeMethod | BindingFlags.GetProperty,
            null, MemoryImprovements.oWord, null);

            MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
            null, MemoryImprovements.oWord, new object[] { 0 });

            MemoryImprovements.ReleaseCOM();

            // priEHN bounds the file loop through k <= priEHN, so it admits priEHN + 1 files. With
            // 12000000, any list shorter than 12000001 files is processed whole, while 5 stops
            // after k = 5, the sixth file. The same value also marks the last processed file in
            // both break tests below.
            int priEHN = 12000000;
            // Number of output sections that already belong to earlier files. Header and footer
            // steps touch only sections cnt + 1 to sectionCount, the ones added by the current
            // file. If the output had 3 sections before this file and 5 after pasting, only
            // sections 4 and 5 are processed.
            int cnt = 0;
            // Boxed section count of the output, re-read each time the output is reopened in a
            // header or footer step, except in header steps after the file's break. It keeps the
            // last value read across files and is null until the first such read.
            object sectionCount = null;
            // If either RenMove flag is true, the limit of 5 is chosen; both flags are read once,
            // before the loop starts.
            if (SettingsHelper.RenMove || frmPurchase.RenMove)
                priEHN = 5;
            // Each pass handles one file in a fixed order. It copies the body, pastes it into the
            // output, runs a header pass for each existing header and then a footer pass for
            // footer 1. A failed paste skips the rest of the pass through continue.
            for (int k = 0; k < filename.Count && k <= priEHN; k++)
            {

                // The source path is written to the console before the file is opened, so the last
                // printed path names the file in progress when a later call throws.
                Console.WriteLine(filename[k]);

                // The phase rebuilds its Word state from scratch: a fresh Documents object,
                // visibility and activation, then the source opened by its path. oDocs and insDoc
                // from earlier phases are overwritten, not reused.
                MemoryImprovements.StartWord();
                oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, MemoryImprovements.oWord, null);
                System.Threading.Thread.Sleep(200);
                MemoryImprovements.oWord.GetType().InvokeMember("Visible",
                BindingFlags.SetProperty,
                null, MemoryImprovements.oWord, new object[] { true });
                System.Threading.Thread.Sleep(200);
                MemoryImprovements.oWord.GetType().InvokeMember("Activate",
                BindingFlags.InvokeMethod,
                null, MemoryImprovements.oWord, null);
                System.Threading.Thread.Sleep(200);

                object insDoc = oDocs.GetType().InvokeMember("Open",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, oDocs, new object[] { filename[k] });
                insDoc.GetType().InvokeMember("Activate",
                BindingFlags.InvokeMethod,
                null, insDoc, null);

                selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, MemoryImprovements.oWord, null);
                // The member named by StringTable.Get(23518) is called on the source's selection
                // with no arguments, and Copy then puts whatever the selection covers on the
                // clipboard. A 1070 ms pause follows before the selection is moved again.
                selection.GetType().InvokeMember(StringTable.Get(23518),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, selection, null);

                // Cleared right before Copy, so that when the paste phase reads the clipboard it
                // holds only what this Copy put there.
                System.Windows.Forms.Clipboard.Clear();

                selection.GetType().InvokeMember("Copy",
                BindingFlags.InvokeMethod,
                null, selection, null);
                System.Threading.Thread.Sleep(1070);

                // Moves the selection through the members named by StringTable.Get(23548) and
                // StringTable.Get(23565). The same pair, with missing and id, recurs at each point
                // where the output's selection is positioned, so changing one occurrence changes
                // where only that one step acts.
                selection.GetType().InvokeMember(StringTable.Get(23548),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, selection, new object[] { missing });
                selection.GetType().InvokeMember(StringTable.Get(23565),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, selection, new object[] { id, null });

                // The header and footer counts come from the source's first section only and are
                // read while the source is still open. They stay boxed until they are cast to int
                // as the bound of the header loop and in the footer test. Header and footer
                // objects of later source sections are never read.
                object firstSection = insDoc.GetType().InvokeMember("Sections",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, insDoc, new object[] { 1 });
                object headers = firstSection.GetType().InvokeMember("Headers",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, firstSection, null);
                object headerCount = headers.GetType().InvokeMember(StringTable.Get(23610),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, headers, null);
                object footers = firstSection.GetType().InvokeMember("Footers",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, firstSection, null);
                object footerCount = footers.GetType().InvokeMember(StringTable.Get(23610),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, footers, null);

                // Closes the source through the member named by StringTable.Get(23636); any
                // failure there is swallowed, so the paste phase still runs. ScreenUpdating is set
                // to 0 inside the try and again after it, so the setting is still applied when the
                // try fails at its first call.
                try
                {
                    MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                    null, MemoryImprovements.oWord, new object[] { 0 });

                    insDoc.GetType().InvokeMember(StringTable.Get(23636),
                    BindingFlags.InvokeMethod, null, insDoc, null);
                }
                catch { }

                MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                null, MemoryImprovements.oWord, new object[] { 0 });
                // ReleaseCOM ends the copy phase; the clipboard, not any COM object, carries the
                // copied body into the paste phase.
                MemoryImprovements.ReleaseCOM();

                MemoryImprovements.StartWord();
                oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, MemoryImprovements.oWord, null);
                System.Threading.Thread.Sleep(200);
                MemoryImprovements.oWord.GetType().InvokeMember("Visible",
                BindingFlags.SetProperty,
                null, MemoryImprovements.oWord, new object[] { true });
                System.Threading.Thread.Sleep(200);
                MemoryImprovements.oWord.GetType().InvokeMember("Activate",
                BindingFlags.InvokeMethod,
                null, MemoryImprovements.oWord, null);
                System.Threading.Thread.Sleep(200);
                // The output is reopened from outputFilepath, so it holds everything saved by
                // earlier passes. Its selection is then moved by the same three calls that were
                // used on the source, before pasting.
                oDoc = oDocs.GetType().InvokeMember("Open",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, oDocs, new object[] { outputFilepath });
                oDoc.GetType().InvokeMember("Activate",
                BindingFlags.InvokeMethod,
                null, oDoc, null);

                selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, MemoryImprovements.oWord, null);
                selection.GetType().InvokeMember(StringTable.Get(23518),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, selection, null);
                selection.GetType().InvokeMember(StringTable.Get(23548),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, selection, new object[] { missing });
                selection.GetType().InvokeMember(StringTable.Get(23565),
                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                null, selection, new object[] { id, null });
                System.Threading.Thread.Sleep(500);

                // pasteFormat 16 is boxed once per file and reused by the body paste and by every
                // header and footer paste of that file.
                object pasteFormat = 16;
                try
                {
                    // KeepFormat chooses between the paste members named by StringTable.Get(23647)
                    // and StringTable.Get(23676). Only the first branch fetches Selection again
                    // before pasting; the second pastes through the selection already positioned
                    // above.
                    if (Properties.Settings.Default.KeepFormat)
                    {
                        selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, MemoryImprovements.oWord, null);
                        selection.GetType().InvokeMember(StringTable.Get(23647),
                        BindingFlags.InvokeMethod,
                        null, selection, new object[] { pasteFormat });
                    }
                    else
                    {
                        selection.GetType().InvokeMember(StringTable.Get(23676),
                        BindingFlags.InvokeMethod,
                        null, selection, new object[] { pasteFormat });
                    }
                }
                catch
                {
                    MemoryImprovements.ReleaseCOM();
                    MemoryImprovements.CloseWord();
                    continue;
                }

                System.Threading.Thread.Sleep(1070);
                // Every save uses the same GUID path and overwrites the previous state. The output
                // is then closed the same way as the source, and failures are ignored.
                oDoc.GetType().InvokeMember("SaveAs", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
                null, oDoc, new object[] { outputFilepath });

                try
                {
                    MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                    null, MemoryImprovements.oWord, new object[] { 0 });

                    oDoc.GetType().InvokeMember(StringTable.Get(23636),
                    BindingFlags.InvokeMethod, null, oDoc, null);
                }
                catch { }

                MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                null, MemoryImprovements.oWord, new object[] { 0 });
                MemoryImprovements.ReleaseCOM();

                // Set once the header step has added this file's break, so that a file gets one
                // break however many of its headers exist.
                bool breakAdded = false;
                // Runs once for each header index of the source's first section, 1 to headerCount,
                // and each pass reopens first the source and then the output. A file with three
                // headers therefore costs three extra open-close rounds of each document. With
                // headerCount 0 no pass runs, sectionCount is not refreshed and, without
                // CopyFooters, no break is added for this file.
                for (int headerIndex = 1; headerIndex <= (int)headerCount; headerIndex++)
                {
                    MemoryImprovements.StartWord();
                    oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, MemoryImprovements.oWord, null);
                    System.Threading.Thread.Sleep(200);
                    MemoryImprovements.oWord.GetType().InvokeMember("Visible",
                    BindingFlags.SetProperty,
                    null, MemoryImprovements.oWord, new object[] { true });
                    System.Threading.Thread.Sleep(200);
                    MemoryImprovements.oWord.GetType().InvokeMember("Activate",
                    BindingFlags.InvokeMethod,
                    null, MemoryImprovements.oWord, null);
                    System.Threading.Thread.Sleep(200);

                    insDoc = oDocs.GetType().InvokeMember("Open",
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                    null, oDocs, new object[] { filename[k] });
                    insDoc.GetType().InvokeMember("Activate",
                    BindingFlags.InvokeMethod,
                    null, insDoc, null);
                    selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                    null, MemoryImprovements.oWord, null);

                    // Each header pass reads the source's first section again and takes from it
                    // the header at headerIndex, the same collection that headerCount was read
                    // from.
                    firstSection = insDoc.GetType().InvokeMember("Sections",
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                    null, insDoc, new object[] { 1 });
                    object header = firstSection.GetType().InvokeMember("Headers",
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                    null, firstSection, new object[] { headerIndex });
                    // Headers that do not exist are skipped entirely: no copy, no paste, no
                    // sectionCount refresh and no break for that index.
                    bool exists = (bool)header.GetType().InvokeMember(StringTable.Get(23687),
                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                    null, header, null);

                    if (exists)
                    {
                        // The clipboard is cleared, filled with the text from
                        // StringTable.Get(23700) and cleared again before the header copy. SetText
                        // is retried until a call returns without throwing, and each exception in
                        // between is swallowed.
                        System.Windows.Forms.Clipboard.Clear();

                        bool clipboardSet = false;
                        while (!clipboardSet)
                        {
                            try
                            {
                                System.Windows.Forms.Clipboard.SetText(StringTable.Get(23700));
                                clipboardSet = true;
                            }
                            catch
                            {
                            }
                        }

                        System.Windows.Forms.Clipboard.Clear();

                        // The header's Range gets the members named by StringTable.Get(23518) and
                        // StringTable.Get(23714) before Copy. The copied header then stays on the
                        // clipboard for the whole paste pass and is pasted into every targeted
                        // section.
                        object sourceRange = header.GetType().InvokeMember("Range",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, header, null);
                        sourceRange.GetType().InvokeMember(StringTable.Get(23518),
                        BindingFlags.InvokeMethod,
                        null, sourceRange, null);
                        sourceRange.GetType().InvokeMember(StringTable.Get(23714),
                        BindingFlags.InvokeMethod,
                        null, sourceRange, null);
                        sourceRange.GetType().InvokeMember("Copy",
                        BindingFlags.InvokeMethod,
                        null, sourceRange, null);
                        System.Threading.Thread.Sleep(1070);

                        try
                        {
                            MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                            null, MemoryImprovements.oWord, new object[] { 0 });

                            // The source is closed before the output is opened, so only the
                            // clipboard carries the header across.
                            insDoc.GetType().InvokeMember(StringTable.Get(23636),
                            BindingFlags.InvokeMethod, null, insDoc, null);
                        }
                        catch { }

                        MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                        null, MemoryImprovements.oWord, new object[] { 0 });
                        MemoryImprovements.ReleaseCOM();

                        MemoryImprovements.StartWord();
                        oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, MemoryImprovements.oWord, null);
                        System.Threading.Thread.Sleep(200);
                        MemoryImprovements.oWord.GetType().InvokeMember("Visible",
                        BindingFlags.SetProperty,
                        null, MemoryImprovements.oWord, new object[] { true });
                        System.Threading.Thread.Sleep(200);
                        MemoryImprovements.oWord.GetType().InvokeMember("Activate",
                        BindingFlags.InvokeMethod,
                        null, MemoryImprovements.oWord, null);
                        System.Threading.Thread.Sleep(200);
                        // The output reopened here is the version saved by the body paste or by
                        // the previous header pass of this file.
                        oDoc = oDocs.GetType().InvokeMember("Open",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDocs, new object[] { outputFilepath });
                        oDoc.GetType().InvokeMember("Activate",
                        BindingFlags.InvokeMethod,
                        null, oDoc, null);

                        // Refreshed after the reopen, so the count now includes the current file's
                        // sections; once this file's break is added it is kept, so the section
                        // that break starts is not counted as the current file's.
                        object sections = oDoc.GetType().InvokeMember("Sections",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDoc, null);
                        if (!breakAdded)
                            sectionCount = sections.GetType().InvokeMember(StringTable.Get(23610),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, sections, null);

                        // Runs over every section of the output, old and new, and sets the
                        // property named by StringTable.Get(23727) to false on header indexes 1 to
                        // 3, whatever CopyHeaders or headerIndex is. With sectionCount 5, that is
                        // 15 property sets per header pass.
                        for (int sectionIndex = 1; sectionIndex <= (int)sectionCount; sectionIndex++)
                        {
                            object section = oDoc.GetType().InvokeMember("Sections",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, oDoc, new object[] { sectionIndex });
                            for (int index = 1; index <= 3; index++)
                            {
                                object sectionHeader = section.GetType().InvokeMember("Headers",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, section, new object[] { index });
                                sectionHeader.GetType().InvokeMember(StringTable.Get(23727),
                                BindingFlags.SetProperty,
                                null, sectionHeader, new object[] { false });
                            }
                        }

                        // Covers only the sections the current file added, cnt + 1 to
                        // sectionCount, and only the header at the current headerIndex.
                        for (int sectionIndex = cnt + 1; sectionIndex <= (int)sectionCount; sectionIndex++)
                        {
                            object section = oDoc.GetType().InvokeMember("Sections",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, oDoc, new object[] { sectionIndex });
                            object sectionHeader = section.GetType().InvokeMember("Headers",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, section, new object[] { headerIndex });

                            // With CopyHeaders, the property named by StringTable.Get(23727) is
                            // set to false again on the header being replaced, before its page
                            // numbering is touched and before the paste.
                            if (Properties.Settings.Default.CopyHeaders)
                            {
                                sectionHeader.GetType().InvokeMember(StringTable.Get(23727),
                                BindingFlags.SetProperty,
                                null, sectionHeader, new object[] { false });
                            }

                            // ResetNumering acts only on the first section this file added. With
                            // cnt 3 and sectionCount 5, only section 4 is changed: the object read
                            // through StringTable.Get(23756) gets its StringTable.Get(23779)
                            // property set to true and its StringTable.Get(23830) property set to
                            // 1.
                            if (Properties.Settings.Default.ResetNumering)
                            {
                                if (sectionIndex == cnt + 1)
                                {
                                    object pageNumbers = sectionHeader.GetType().InvokeMember(StringTable.Get(23756),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, sectionHeader, null);
                                    pageNumbers.GetType().InvokeMember(StringTable.Get(23779),
                                    BindingFlags.SetProperty,
                                    null, pageNumbers, new object[] { true });
                                    pageNumbers.GetType().InvokeMember(StringTable.Get(23830),
                                    BindingFlags.SetProperty,
                                    null, pageNumbers, new object[] { 1 });
                                }
                            }

                            if (Properties.Settings.Default.CopyHeaders)
                            {
                                // The paste target is the whole range of the header at
                                // headerIndex. After the members named by StringTable.Get(23518)
                                // and StringTable.Get(23714) are called, the clipboard is pasted
                                // with the same KeepFormat choice as the body. A failed paste is
                                // swallowed and the loop goes on to the next section, and the
                                // pause follows only a successful paste.
                                object targetRange = sectionHeader.GetType().InvokeMember("Range",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, sectionHeader, null);
                                targetRange.GetType().InvokeMember(StringTable.Get(23518),
                                BindingFlags.InvokeMethod,
                                null, targetRange, null);
                                targetRange.GetType().InvokeMember(StringTable.Get(23714),
                                BindingFlags.InvokeMethod,
                                null, targetRange, null);
                                try
                                {
                                    if (Properties.Settings.Default.KeepFormat)
                                    {
                                        targetRange.GetType().InvokeMember(StringTable.Get(23647),
                                        BindingFlags.InvokeMethod,
                                        null, targetRange, new object[] { pasteFormat });
                                    }
                                    else
                                    {
                                        targetRange.GetType().InvokeMember(StringTable.Get(23676),
                                        BindingFlags.InvokeMethod,
                                        null, targetRange, new object[] { pasteFormat });
                                    }
                                    System.Threading.Thread.Sleep(1070);
                                }
                                catch
                                {
                                }
                            }
                        }

                        // ReplaceNumPages scans the fields of the header at headerIndex in each
                        // section this file added. For each matching field, it calls the member
                        // named by StringTable.Get(23953) on that field and adds a new field built
                        // from the StringTable.Get(23994) code over the field's result range.
                        // lastSection fixes the upper bound as an int read in this pass.
                        if (Properties.Settings.Default.ReplaceNumPages)
                        {
                            int lastSection = (int)sectionCount;
                            for (int sectionIndex = cnt + 1; sectionIndex <= lastSection; sectionIndex++)
                            {
                                object section = oDoc.GetType().InvokeMember("Sections",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, oDoc, new object[] { sectionIndex });

                                object sectionHeader = section.GetType().InvokeMember("Headers",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, section, new object[] { headerIndex });
                                object headerRange = sectionHeader.GetType().InvokeMember("Range",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, sectionHeader, null);
                                object fields = headerRange.GetType().InvokeMember(StringTable.Get(23859),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, headerRange, null);
                                object fieldCount = fields.GetType().InvokeMember(StringTable.Get(23610),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, fields, null);

                                // fieldIndex is a 1-based position in the header's field list and
                                // advances by the change in list size at each step, so fields are
                                // visited in order while added fields shift later positions.
                                // emptyFieldType -1 is the type argument passed to Fields.Add.
                                object emptyFieldType = -1;
                                int fieldIndex = 1;
                                int added = 0;
                                bool done = false;
                                // Each pass re-fetches the header, its range and its field list,
                                // because the previous pass may have added or changed fields. done
                                // is set once fieldIndex passes the fresh count, so an empty field
                                // list ends the loop at once.
                                while (!done)
                                {
                                    System.Threading.Thread.Sleep(300);
                                    // Before each look at the fields, after a 300 ms pause, the
                                    // view of the active window has its StringTable.Get(23906)
                                    // property set to true; it is set back to false only in the
                                    // end-of-file step.
                                    object window = oDoc.GetType().InvokeMember("ActiveWindow",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, oDoc, null);
                                    object view = window.GetType().InvokeMember(StringTable.Get(23897),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, window, null);
                                    view.GetType().InvokeMember(StringTable.Get(23906),
                                    BindingFlags.SetProperty,
                                    null, view, new object[] { true });

                                    sectionHeader = section.GetType().InvokeMember("Headers",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, section, new object[] { headerIndex });
                                    headerRange = sectionHeader.GetType().InvokeMember("Range",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, sectionHeader, null);
                                    fields = headerRange.GetType().InvokeMember(StringTable.Get(23859),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, headerRange, null);
                                    fieldCount = fields.GetType().InvokeMember(StringTable.Get(23610),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, fields, null);
                                    int countBefore = (int)fieldCount;

                                    if (fieldIndex > countBefore)
                                        done = true;

                                    if (!done)
                                    {
                                        object field = headerRange.GetType().InvokeMember(StringTable.Get(23859),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, headerRange, new object[] { fieldIndex });
                                        // The field's type, read through StringTable.Get(23935),
                                        // is compared with numPagesFieldType. Fields of any other
                                        // type are left unchanged and only advance fieldIndex by
                                        // one.
                                        object fieldType = field.GetType().InvokeMember(StringTable.Get(23935),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, field, null);
                                        int numPagesFieldType = 26;

                                        if ((int)fieldType == numPagesFieldType)
                                        {
                                            // For a matching field, the result range is read
                                            // through StringTable.Get(23944) and the member named
                                            // by StringTable.Get(23953) is called on the field.
                                            // The result range is then reset through
                                            // StringTable.Get(23977), with its own
                                            // StringTable.Get(23966) value at both ends.
                                            object result = field.GetType().InvokeMember(StringTable.Get(23944),
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, field, null);
                                            field.GetType().InvokeMember(StringTable.Get(23953),
                                            BindingFlags.InvokeMethod,
                                            null, field, null);
                                            object start = result.GetType().InvokeMember(StringTable.Get(23966),
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, result, null);
                                            result.GetType().InvokeMember(StringTable.Get(23977),
                                            BindingFlags.InvokeMethod,
                                            null, result, new object[] { start, start });
                                            string fieldCode = StringTable.Get(23994);
                                            object docFields = oDoc.GetType().InvokeMember(StringTable.Get(23859),
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, oDoc, null, null);
                                            // Fields.Add is called on the whole document's field
                                            // collection, not on the header's. It gets the result
                                            // range as its location, the StringTable.Get(23994)
                                            // code and false as the last argument, and the member
                                            // named by StringTable.Get(24019) is then called on
                                            // the new field.
                                            object newField = docFields.GetType().InvokeMember("Add",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, docFields, new object[] { result, emptyFieldType, fieldCode, false });
                                            newField.GetType().InvokeMember(StringTable.Get(24019),
                                            BindingFlags.InvokeMethod,
                                            null, newField, null);
                                        }

                                        sectionHeader = section.GetType().InvokeMember("Headers",
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, section, new object[] { headerIndex });
                                        headerRange = sectionHeader.GetType().InvokeMember("Range",
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, sectionHeader, null);
                                        fields = headerRange.GetType().InvokeMember(StringTable.Get(23859),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, headerRange, null);
                                        fieldCount = fields.GetType().InvokeMember(StringTable.Get(23610),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, fields, null);
                                        int countAfter = (int)fieldCount;

                                        // added is the change in field count caused by this step.
                                        // With 3 fields and fieldIndex 1: if the count stays at 3,
                                        // fieldIndex becomes 2. If it rises to 4, added is 1 and
                                        // fieldIndex jumps to 3. If it drops to 2, added is -1 and
                                        // fieldIndex stays at 1, so that position is read again on
                                        // the next pass.
                                        added = countAfter - countBefore;
                                        if (added == 0)
                                            fieldIndex++;
                                        else
                                            fieldIndex += added + 1;
                                    }
                                }
                            }
                        }

                        // Without footer copying, the header step also does the end-of-file work
                        // for this file: it sets the view property to false and, unless this is
                        // the last file, adds a break in the first pass whose header exists. With
                        // CopyFooters on, the footer step does this instead.
                        if (!Properties.Settings.Default.CopyFooters)
                        {
                            System.Threading.Thread.Sleep(300);
                            object activeWindow = oDoc.GetType().InvokeMember("ActiveWindow",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, oDoc, null);
                            object activeView = activeWindow.GetType().InvokeMember(StringTable.Get(23897),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, activeWindow, null);
                            activeView.GetType().InvokeMember(StringTable.Get(23906),
                            BindingFlags.SetProperty,
                            null, activeView, new object[] { false });

                            // No break follows the last file of the list, or the file at k ==
                            // priEHN, which is the last one the capped loop reaches. With 4 files
                            // and no cap, breaks follow files 0, 1 and 2 only; with the cap of 5
                            // and 9 files, k = 5 gets none.
                            if (k != filename.Count - 1 && k != priEHN && !breakAdded)
                            {
                                breakAdded = true;
                                // The break goes in at the range of the object found through
                                // StringTable.Get(24051) under the name from
                                // StringTable.Get(24032), not at the selection. It is inserted
                                // through the member named by StringTable.Get(24070) with
                                // breakType 2. The selection is then moved with the usual three
                                // calls, and the else branch moves it the same way without a
                                // break.
                                object targetName = StringTable.Get(24032);
                                object breakType = 2;
                                object target = oDoc.GetType().InvokeMember(StringTable.Get(24051),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, oDoc, new object[] { targetName });
                                object targetRange = target.GetType().InvokeMember("Range",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, target, null);
                                targetRange.GetType().InvokeMember(StringTable.Get(24070),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, targetRange, new object[] { breakType });

                                selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, MemoryImprovements.oWord, null);
                                selection.GetType().InvokeMember(StringTable.Get(23518),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, selection, null);
                                selection.GetType().InvokeMember(StringTable.Get(23548),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, selection, new object[] { missing });
                                selection.GetType().InvokeMember(StringTable.Get(23565),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, selection, new object[] { id, null });
                            }
                            else
                            {
                                selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, MemoryImprovements.oWord, null);
                                selection.GetType().InvokeMember(StringTable.Get(23518),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, selection, null);
                                selection.GetType().InvokeMember(StringTable.Get(23548),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, selection, new object[] { missing });
                                selection.GetType().InvokeMember(StringTable.Get(23565),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, selection, new object[] { id, null });
                            }
                        }

                        // Each header pass saves and closes the output, so the next header pass,
                        // or the footer pass, reopens the version that includes this header.
                        oDoc.GetType().InvokeMember("SaveAs", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
                        null, oDoc, new object[] { outputFilepath });

                        try
                        {
                            MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                            null, MemoryImprovements.oWord, new object[] { 0 });

                            oDoc.GetType().InvokeMember(StringTable.Get(23636),
                            BindingFlags.InvokeMethod, null, oDoc, null);
                        }
                        catch { }

                        MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                        null, MemoryImprovements.oWord, new object[] { 0 });
                        MemoryImprovements.ReleaseCOM();
                    }
                }

                // Without footer copying, cnt from here equals the output's section count as last
                // read in a header step. With it, the footer step still needs the current file's
                // sections above cnt and updates cnt itself at its end.
                if (!Properties.Settings.Default.CopyFooters)
                    cnt = (int)sectionCount;

                if (Properties.Settings.Default.CopyFooters)
                {
                    // The footer pass handles footer index 1 only. Because footerIndex is fixed,
                    // the test only asks whether the source's first section has at least one
                    // footer. When footerCount is 0, the whole pass is skipped, including the
                    // break and the cnt update at its end, so the next file's ranges start from
                    // the same cnt.
                    int footerIndex = 1;
                    if (footerIndex <= (int)footerCount)
                    {
                        MemoryImprovements.StartWord();
                        oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, MemoryImprovements.oWord, null);
                        System.Threading.Thread.Sleep(200);
                        MemoryImprovements.oWord.GetType().InvokeMember("Visible",
                        BindingFlags.SetProperty,
                        null, MemoryImprovements.oWord, new object[] { true });
                        System.Threading.Thread.Sleep(200);
                        MemoryImprovements.oWord.GetType().InvokeMember("Activate",
                        BindingFlags.InvokeMethod,
                        null, MemoryImprovements.oWord, null);
                        System.Threading.Thread.Sleep(200);

                        // The footer copy mirrors the header copy: reopen the source, take footer
                        // 1 of its first section, clear the clipboard, copy, pause, then close the
                        // source. Unlike the header copy, only the member named by
                        // StringTable.Get(23714) is called on the range before Copy, and the range
                        // is moved with StringTable.Get(23548) afterward.
                        insDoc = oDocs.GetType().InvokeMember("Open",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDocs, new object[] { filename[k] });
                        insDoc.GetType().InvokeMember("Activate",
                        BindingFlags.InvokeMethod,
                        null, insDoc, null);
                        selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, MemoryImprovements.oWord, null);

                        firstSection = insDoc.GetType().InvokeMember("Sections",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, insDoc, new object[] { 1 });
                        object footer = firstSection.GetType().InvokeMember("Footers",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, firstSection, new object[] { footerIndex });
                        object sourceRange = footer.GetType().InvokeMember("Range",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, footer, null);
                        sourceRange.GetType().InvokeMember(StringTable.Get(23714),
                        BindingFlags.InvokeMethod,
                        null, sourceRange, null);

                        System.Windows.Forms.Clipboard.Clear();

                        sourceRange.GetType().InvokeMember("Copy",
                        BindingFlags.InvokeMethod,
                        null, sourceRange, null);
                        System.Threading.Thread.Sleep(1070);
                        sourceRange.GetType().InvokeMember(StringTable.Get(23548),
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, sourceRange, new object[] { missing });

                        try
                        {
                            MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                            null, MemoryImprovements.oWord, new object[] { 0 });

                            insDoc.GetType().InvokeMember(StringTable.Get(23636),
                            BindingFlags.InvokeMethod, null, insDoc, null);
                        }
                        catch { }

                        MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                        null, MemoryImprovements.oWord, new object[] { 0 });
                        MemoryImprovements.ReleaseCOM();

                        MemoryImprovements.StartWord();
                        oDocs = MemoryImprovements.oWord.GetType().InvokeMember("Documents",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, MemoryImprovements.oWord, null);
                        System.Threading.Thread.Sleep(200);
                        MemoryImprovements.oWord.GetType().InvokeMember("Visible",
                        BindingFlags.SetProperty,
                        null, MemoryImprovements.oWord, new object[] { true });
                        System.Threading.Thread.Sleep(200);
                        MemoryImprovements.oWord.GetType().InvokeMember("Activate",
                        BindingFlags.InvokeMethod,
                        null, MemoryImprovements.oWord, null);
                        System.Threading.Thread.Sleep(200);
                        // The output reopened here already contains this file's body and any
                        // header changes, because each header pass saved it.
                        oDoc = oDocs.GetType().InvokeMember("Open",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDocs, new object[] { outputFilepath });
                        oDoc.GetType().InvokeMember("Activate",
                        BindingFlags.InvokeMethod,
                        null, oDoc, null);

                        object sections = oDoc.GetType().InvokeMember("Sections",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDoc, null);
                        // Re-read after the reopen; cnt + 1 to sectionCount is the range processed
                        // below.
                        sectionCount = sections.GetType().InvokeMember(StringTable.Get(23610),
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, sections, null);

                        for (int sectionIndex = cnt + 1; sectionIndex <= (int)sectionCount; sectionIndex++)
                        {
                            object section = oDoc.GetType().InvokeMember("Sections",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, oDoc, new object[] { sectionIndex });
                            object sectionFooter = section.GetType().InvokeMember("Footers",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, section, new object[] { footerIndex });

                            // unlink holds only for the first section this file added and only
                            // when CopyHeaders is off. The CopyFooters test inside it reads the
                            // same setting that already admitted this block. With CopyHeaders on,
                            // this step sets that property on no footer.
                            bool unlink = sectionIndex == cnt + 1 && Properties.Settings.Default.CopyFooters && !Properties.Settings.Default.CopyHeaders;
                            if (unlink)
                            {
                                sectionFooter.GetType().InvokeMember(StringTable.Get(23727),
                                BindingFlags.SetProperty,
                                null, sectionFooter, new object[] { false });
                            }

                            // Same rule as for headers: only the first new section gets the
                            // footer's StringTable.Get(23756) object with StringTable.Get(23779)
                            // set to true and StringTable.Get(23830) set to 1.
                            if (Properties.Settings.Default.ResetNumering)
                            {
                                if (sectionIndex == cnt + 1)
                                {
                                    object pageNumbers = sectionFooter.GetType().InvokeMember(StringTable.Get(23756),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, sectionFooter, null);
                                    pageNumbers.GetType().InvokeMember(StringTable.Get(23779),
                                    BindingFlags.SetProperty,
                                    null, pageNumbers, new object[] { true });
                                    pageNumbers.GetType().InvokeMember(StringTable.Get(23830),
                                    BindingFlags.SetProperty,
                                    null, pageNumbers, new object[] { 1 });
                                }
                            }

                            if (Properties.Settings.Default.CopyFooters)
                            {
                                // For each new section, the range of footer 1 gets the member
                                // named by StringTable.Get(23714), and then the footer copied from
                                // the source is pasted with the KeepFormat choice. Failures are
                                // swallowed section by section. Unlike the header paste, no
                                // StringTable.Get(23518) call comes before this paste.
                                object targetRange = sectionFooter.GetType().InvokeMember("Range",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, sectionFooter, null);
                                targetRange.GetType().InvokeMember(StringTable.Get(23714),
                                BindingFlags.InvokeMethod,
                                null, targetRange, null);
                                try
                                {
                                    if (Properties.Settings.Default.KeepFormat)
                                    {
                                        targetRange.GetType().InvokeMember(StringTable.Get(23647),
                                        BindingFlags.InvokeMethod,
                                        null, targetRange, new object[] { pasteFormat });
                                    }
                                    else
                                    {
                                        targetRange.GetType().InvokeMember(StringTable.Get(23676),
                                        BindingFlags.InvokeMethod,
                                        null, targetRange, new object[] { pasteFormat });
                                    }
                                    System.Threading.Thread.Sleep(1070);
                                }
                                catch
                                {
                                }
                            }
                        }

                        // After the footer pastes, the document-level object read through
                        // StringTable.Get(24093) gets the member named by StringTable.Get(23714),
                        // and a fresh Selection is moved with the usual pair; the footer pass
                        // inserts its break at this selection.
                        object oContent = oDoc.GetType().InvokeMember(StringTable.Get(24093),
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDoc, null);
                        oContent.GetType().InvokeMember(StringTable.Get(23714),
                        BindingFlags.InvokeMethod,
                        null, oContent, null);
                        selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, MemoryImprovements.oWord, null);
                        selection.GetType().InvokeMember(StringTable.Get(23548),
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, selection, new object[] { missing });
                        selection.GetType().InvokeMember(StringTable.Get(23565),
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, selection, new object[] { id, null });

                        // The field scan works like the header version, on footer 1 of each new
                        // section and with the same index stepping. After its loop, the footer
                        // range also gets the member named by StringTable.Get(23548) with missing.
                        if (Properties.Settings.Default.ReplaceNumPages)
                        {
                            int lastSection = (int)sectionCount;
                            for (int sectionIndex = cnt + 1; sectionIndex <= lastSection; sectionIndex++)
                            {
                                object section = oDoc.GetType().InvokeMember("Sections",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, oDoc, new object[] { sectionIndex });

                                object sectionFooter = section.GetType().InvokeMember("Footers",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, section, new object[] { footerIndex });
                                object footerRange = sectionFooter.GetType().InvokeMember("Range",
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, sectionFooter, null);
                                object fields = footerRange.GetType().InvokeMember(StringTable.Get(23859),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, footerRange, null);
                                object fieldCount = fields.GetType().InvokeMember(StringTable.Get(23610),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, fields, null);

                                object emptyFieldType = -1;
                                int fieldIndex = 1;
                                int added = 0;
                                bool done = false;
                                while (!done)
                                {
                                    System.Threading.Thread.Sleep(300);
                                    object window = oDoc.GetType().InvokeMember("ActiveWindow",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, oDoc, null);
                                    object view = window.GetType().InvokeMember(StringTable.Get(23897),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, window, null);
                                    view.GetType().InvokeMember(StringTable.Get(23906),
                                    BindingFlags.SetProperty,
                                    null, view, new object[] { true });

                                    sectionFooter = section.GetType().InvokeMember("Footers",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, section, new object[] { footerIndex });
                                    footerRange = sectionFooter.GetType().InvokeMember("Range",
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, sectionFooter, null);
                                    fields = footerRange.GetType().InvokeMember(StringTable.Get(23859),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, footerRange, null);
                                    fieldCount = fields.GetType().InvokeMember(StringTable.Get(23610),
                                    BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                    null, fields, null);
                                    int countBefore = (int)fieldCount;

                                    if (fieldIndex > countBefore)
                                        done = true;

                                    if (!done)
                                    {
                                        object field = footerRange.GetType().InvokeMember(StringTable.Get(23859),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, footerRange, new object[] { fieldIndex });
                                        object fieldType = field.GetType().InvokeMember(StringTable.Get(23935),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, field, null);
                                        int numPagesFieldType = 26;

                                        if ((int)fieldType == numPagesFieldType)
                                        {
                                            object result = field.GetType().InvokeMember(StringTable.Get(23944),
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, field, null);
                                            field.GetType().InvokeMember(StringTable.Get(23953),
                                            BindingFlags.InvokeMethod,
                                            null, field, null);
                                            object start = result.GetType().InvokeMember(StringTable.Get(23966),
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, result, null);
                                            result.GetType().InvokeMember(StringTable.Get(23977),
                                            BindingFlags.InvokeMethod,
                                            null, result, new object[] { start, start });
                                            string fieldCode = StringTable.Get(23994);
                                            object docFields = oDoc.GetType().InvokeMember(StringTable.Get(23859),
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, oDoc, null, null);
                                            object newField = docFields.GetType().InvokeMember("Add",
                                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                            null, docFields, new object[] { result, emptyFieldType, fieldCode, false });
                                            newField.GetType().InvokeMember(StringTable.Get(24019),
                                            BindingFlags.InvokeMethod,
                                            null, newField, null);
                                        }

                                        sectionFooter = section.GetType().InvokeMember("Footers",
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, section, new object[] { footerIndex });
                                        footerRange = sectionFooter.GetType().InvokeMember("Range",
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, sectionFooter, null);
                                        fields = footerRange.GetType().InvokeMember(StringTable.Get(23859),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, footerRange, null);
                                        fieldCount = fields.GetType().InvokeMember(StringTable.Get(23610),
                                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                        null, fields, null);
                                        int countAfter = (int)fieldCount;

                                        added = countAfter - countBefore;
                                        if (added == 0)
                                            fieldIndex++;
                                        else
                                            fieldIndex += added + 1;
                                    }
                                }

                                footerRange.GetType().InvokeMember(StringTable.Get(23548),
                                BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                                null, footerRange, new object[] { missing });
                            }
                        }

                        // Sets the view's StringTable.Get(23906) property back to false, whether
                        // or not a field scan ran in this pass.
                        System.Threading.Thread.Sleep(300);
                        object activeWindow = oDoc.GetType().InvokeMember("ActiveWindow",
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, oDoc, null);
                        object activeView = activeWindow.GetType().InvokeMember(StringTable.Get(23897),
                        BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                        null, activeWindow, null);
                        activeView.GetType().InvokeMember(StringTable.Get(23906),
                        BindingFlags.SetProperty,
                        null, activeView, new object[] { false });

                        // Same last-file rule as the header-pass break, but here the break goes in
                        // through the selection positioned after the footer pastes, with breakType
                        // 2. There is no breakAdded check because this pass runs at most once per
                        // file. Each branch then moves the selection with the usual pair; only the
                        // first fetches a fresh Selection.
                        if (k != filename.Count - 1 && k != priEHN)
                        {
                            object breakType = 2;
                            selection.GetType().InvokeMember(StringTable.Get(24070),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, selection, new object[] { breakType });

                            selection = MemoryImprovements.oWord.GetType().InvokeMember("Selection",
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, MemoryImprovements.oWord, null);
                            selection.GetType().InvokeMember(StringTable.Get(23548),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, selection, new object[] { missing });
                            selection.GetType().InvokeMember(StringTable.Get(23565),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, selection, new object[] { id, null });
                        }
                        else
                        {
                            selection.GetType().InvokeMember(StringTable.Get(23548),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, selection, new object[] { missing });
                            selection.GetType().InvokeMember(StringTable.Get(23565),
                            BindingFlags.InvokeMethod | BindingFlags.GetProperty,
                            null, selection, new object[] { id, null });
                        }

                        // cnt comes from the count read before the break, so any section the break
                        // adds is left to the next file. If 5 sections were read and the break
                        // adds a sixth, cnt becomes 5 and the next file's passes start at section
                        // 6.
                        cnt = (int)sectionCount;

                        // The output is saved before it is closed, so the next file's body paste
                        // opens a document that already contains this break.
                        oDoc.GetType().InvokeMember("SaveAs", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn,
                        null, oDoc, new object[] { outputFilepath });

                        try
                        {
                            MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                            null, MemoryImprovements.oWord, new object[] { 0 });

                            oDoc.GetType().InvokeMember(StringTable.Get(23636),
                            BindingFlags.InvokeMethod, null, oDoc, null);
                        }
                        catch { }

                        MemoryImprovements.oWord.GetType().InvokeMember("ScreenUpdating", BindingFlags.Static | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.IgnoreReturn,
                        null, MemoryImprovements.oWord, new object[] { 0 });
                        MemoryImprovements.ReleaseCOM();
                    }
                }
            }

            // A last ReleaseCOM after the loop, whether the final pass ended normally or through
            // the continue of a failed paste.
            MemoryImprovements.ReleaseCOM();
            // The requested path is cleared before the move, because File.Move throws when the
            // destination already exists. The delete does not depend on the GUID file being
            // present; only the move checks for it.
            if (System.IO.File.Exists(originalOutput))
                System.IO.File.Delete(originalOutput);

            if (System.IO.File.Exists(outputFilepath))
                System.IO.File.Move(outputFilepath, originalOutput);
        }
    }
}
