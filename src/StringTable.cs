using System;

namespace CombineWordDocuments4dots
{
    /// <summary>
    /// The program's own strings, hidden behind ids. This project holds none of them, so every
    /// lookup fails with an exception that names the id.
    /// </summary>
    public static class StringTable
    {
        public static string Get(int id)
        {
            throw new NotSupportedException("StringTable holds no string for id " + id + ".");
        }
    }
}
