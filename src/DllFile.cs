/*
 * Tells whether a file exists at the given path, by calling File.Exists.
 */
using System;
using System.IO;

namespace DllFile
{
    public class DllFile
    {
        public static Boolean checkFileExists(String fileName)
        {
            return File.Exists(fileName);
        }
    }
}
