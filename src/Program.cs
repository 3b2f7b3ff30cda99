/*
 * Scans a directory tree for comparison result text files and writes two summaries into that same
 * directory. Files named sp…result.txt feed SpCompare_summary.txt, and files named
 * metadata….result.txt feed MetadataCompare_summary.txt, each filtered with its own line rules.
 * Every source gets a header naming the part of its file name picked out by a regex, and a closing
 * line of asterisks.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

namespace SqlLogReader
{
    class Program
    {
        private static string fecha_hora = System.DateTime.Now.ToString("yyyyMMdd_HHmmss");
       
        static void Main(string[] args)
        {
            // With no directory argument, prints usage to stderr and exits with code 1.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Uso: SqlLogReader.exe <directorio>");
                Environment.Exit(1);
            }
            string input_path = args[0];
            // Summaries are written into the searched directory itself.
            string output_path = args[0];
            DirectoryInfo dir = new DirectoryInfo(input_path);
            // Searches all subdirectories, and the name checks are case-insensitive through
            // ToLower.
            FileInfo[] Files = dir.GetFiles("*", SearchOption.AllDirectories).Where(f => f.Name.ToLower().StartsWith("sp") && f.Name.ToLower().EndsWith("result.txt")).ToArray();

            if (File.Exists(output_path + "\\SpCompare_summary.txt"))
            {
                File.Delete(output_path + "\\SpCompare_summary.txt");
            }
            using (StreamWriter sw = new StreamWriter(output_path + "\\SpCompare_summary.txt"))
            {
                sw.WriteLine("Directorio buscado:" + dir.FullName);
                sw.WriteLine("Archivos encontrados sp*result.txt: " + Files.Count());

                foreach (FileInfo file in Files) 
                {
                    string[] lines = File.ReadLines(file.FullName).ToArray();
                    // Group 2 is everything from the first dot up to ".Result.", so
                    // "sp.Ventas.Result.txt" gives "Ventas"; on a failed match the group is empty
                    // and the header shows no name.
                    Regex regex = new Regex(@"([\.])(.*)(\.Result)([\.])", RegexOptions.IgnoreCase);
                    Match m = regex.Match(file.Name);
                    sw.WriteLine("Base de datos  - Resumen : " + m.Groups[2]);

                    Boolean new_source = false;
                    // Starts at index 1, so the first line of each file is never copied.
                    for (int i = 1; i < lines.Length; i++)
                    {
                        // Copies the last nine lines verbatim: with 20 lines, i runs 11 to 19; a
                        // file under ten lines is copied whole from index 1.
                        if (i > (lines.Length - 10))
                            sw.WriteLine(lines[i]);
                        else
                        {

                            if (lines[i].ToLower().Contains("missing in target"))
                                sw.WriteLine( m.Groups[2] + " - " + lines[i]);

                            // From a "new in source" line onward, every line is written with the
                            // name prefix.
                            if (lines[i].ToLower().Contains("new in source"))
                            {
                                new_source = true;
                            }
                            if (new_source)
                            {
                                sw.WriteLine(m.Groups[2] + " - " + lines[i]);
                                // The block ends at the line just before one starting with "dbo.",
                                // and that line is still written; lines[i+1] exists because this
                                // branch only runs while i is at most Length-10.
                                if (lines[i+1].StartsWith("dbo."))
                                    new_source = false;
                            }
                        }
                    }
                    sw.WriteLine("**********************************************");
                }
            }

            DirectoryInfo dir2 = new DirectoryInfo(input_path);
            // Unlike the sp search, this requires a dot before "result.txt".
            FileInfo[] Files2 = dir2.GetFiles("*", SearchOption.AllDirectories).Where(f => f.Name.ToLower().StartsWith("metadata") && f.Name.ToLower().EndsWith(".result.txt")).ToArray();

            if (File.Exists(output_path + "\\MetadataCompare_summary.txt"))
            {
                File.Delete(output_path + "\\MetadataCompare_summary.txt");
            }
            using (StreamWriter sw = new StreamWriter(output_path + "\\MetadataCompare_summary.txt"))
            {
                sw.WriteLine("Directorio buscado:" + dir2.FullName);
                sw.WriteLine("Archivos encontrados Metadata*.Result.txt: " + Files2.Count());

                foreach (FileInfo file in Files2)
                {
                    string[] lines = File.ReadLines(file.FullName).ToArray();
                    Regex regex = new Regex(@"([\.])(.*)(\.Result)([\.])", RegexOptions.IgnoreCase);
                    Match m = regex.Match(file.Name);
                    sw.WriteLine("Base de datos  - Resumen : " + m.Groups[2]);
                    Boolean warning = false;
                    Boolean blockResult = false;
                    for (int i = 1; i < lines.Length; i++)
                    {
                        if (blockResult)
                        {
                            sw.WriteLine(lines[i]);

                        }
                        else if (lines[i].Contains("---------------------------------"))
                        {
                            // Once a dashed separator line is found, it and all later lines are
                            // copied verbatim without prefix.
                            blockResult = true;
                            sw.WriteLine(lines[i]);
                        }
                        else
                        {
                            // Before the separator, lines ending in "ok" or "warning" (any case)
                            // are dropped, and all others are written with the name prefix.
                            if (lines[i].ToLower().EndsWith("ok") || lines[i].ToLower().EndsWith("warning"))
                                warning = false;
                            else
                                sw.WriteLine(m.Groups[2] + " - " + lines[i]);
                        }
                    }
                    sw.WriteLine("**********************************************");
                }
            }
        }

        
    }

}
