/*
 * Runs WordHelper.MergeWordDocuments in a fresh temporary folder per test, with an old output file
 * and a table of input paths, then checks the output and the folder's contents.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using CombineWordDocuments4dots;
using Xunit;

namespace WordMerge.Tests
{
    public class MergeWordDocumentsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose()
        {
            // Forgetting Word here makes the next test's StartWord start a new one.
            MemoryImprovements.CloseWord();
            Directory.Delete(folder, true);
        }

        private string OldOutput()
        {
            string output = Path.Combine(folder, "out.doc");
            File.WriteAllText(output, "old");
            return output;
        }

        /// <summary>
        /// Mirrors the single "fullname" column that Program.Main fills.
        /// </summary>
        private static DataTable Table(params string[] paths)
        {
            DataTable table = new DataTable();
            table.Columns.Add("fullname");
            foreach (string path in paths)
                table.Rows.Add(path);
            return table;
        }

        [Fact]
        public void EmptyTableReplacesOutputWithBlankDocumentAndLeavesNoWorkFile()
        {
            string output = OldOutput();

            WordHelper.MergeWordDocuments(Table(), output);

            // Only the output may remain, so no other file written during the merge survives.
            Assert.Equal(new[] { output }, Directory.GetFiles(folder));
            Assert.Equal(0, new FileInfo(output).Length);
        }

        [Fact]
        public void MissingFirstFileThrowsAndLeavesOutputAsItWas()
        {
            string output = OldOutput();

            Assert.Throws<TargetInvocationException>(() =>
                WordHelper.MergeWordDocuments(Table(Path.Combine(folder, "missing.doc")), output));

            Assert.Equal("old", File.ReadAllText(output));
        }
    }
}
