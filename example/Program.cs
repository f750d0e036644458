using System;
using System.IO;
using JalraVan.Encryption.Com;
using JalraVan.Encryption.Internal.EndWindow;

namespace JalraVan.Example
{
    /// <summary>
    /// Does the COM host's part: creates one JalraVanEncryptionCom and, for each line of standard
    /// input "COMMAND INPUT KEYDATA KEYID" (INPUT and KEYDATA file paths, or - for null), calls it
    /// with a null callback and writes the result as one base64 line, null, or an error line.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ArrangeWindow library = new JalraVanEncryptionCom();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    byte[] result = library.IntroduceSubroutine(int.Parse(fields[0]), ReadFile(fields[1]),
                        ReadFile(fields[2]), long.Parse(fields[3]), out byte[] output, null);
                    Console.WriteLine(result == null ? "null" : Convert.ToBase64String(result));
                }
                catch (Exception exception)
                {
                    Console.WriteLine("error: " + exception.Message);
                }
            }
        }

        private static byte[] ReadFile(string path)
        {
            return path == "-" ? null : File.ReadAllBytes(path);
        }
    }
}
