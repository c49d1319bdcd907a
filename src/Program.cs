/*
 * Converts every worksheet of the workbook named by the first argument into its own tab-separated
 * text file, using Syncfusion XlsIO. Each output name is built from the second argument's
 * directory and base name, a three-digit sheet number and the cleaned sheet name. The exit code is
 * 1 only when an exception is caught; a wrong argument count prints usage and still returns 0.
 */
using System;
using System.IO;
using Syncfusion.XlsIO;

namespace XlsConv
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            // Any count other than two prints usage and falls through to the final return 0.
            if (args.Length != 2)
            {
                Console.WriteLine("\nXlsConv v1.0\n> Uso: XlsConv [origem.xls] [destino]");
            }
            else
            {
                try
                {
                    char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                    string destinationPath = args[1];
                    ExcelEngine excelEngine = new ExcelEngine();
                    IApplication excel = excelEngine.Excel;
                    IWorkbook workbook = excel.Workbooks.Open(args[0], ExcelOpenType.Automatic);
                    for (int i = 0; i < workbook.Worksheets.Count; i++)
                    {
                        IWorksheet worksheet = workbook.Worksheets[i];
                        string name = worksheet.Name;
                        foreach (char oldChar in invalidFileNameChars)
                        {
                            name = name.Replace(oldChar, '_');
                        }
                        // '~' separates the name parts, so it is removed from sheet names.
                        name = name.Replace('~', '_');
                        // Example: destination "out/data.csv", second sheet "Q1/Q2" gives
                        // "out/data~002~Q1_Q2.txt"; the destination's extension is dropped.
                        string sheetFilePath = string.Format("{0}~{1}~{2}.txt", Path.Combine(Path.GetDirectoryName(destinationPath), Path.GetFileNameWithoutExtension(destinationPath)), (i + 1).ToString().PadLeft(3, '0'), name);
                        // A sheet with no rows still gets an empty file, so the numbering stays
                        // complete.
                        if (worksheet.Rows.Length == 0)
                        {
                            StreamWriter writer = new StreamWriter(sheetFilePath);
                            writer.Close();
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(worksheet.GetText(1, 1)))
                            {
                                worksheet.SetBlank(1, 1);
                            }
                            worksheet.SaveAs(sheetFilePath, "\t");
                            StreamReader reader = new StreamReader(sheetFilePath);
                            string content = reader.ReadToEnd();
                            reader.Close();
                            // Rewrites the saved text in StreamWriter's default encoding, UTF-8
                            // without a byte-order mark.
                            StreamWriter writer2 = new StreamWriter(sheetFilePath);
                            writer2.Write(content);
                            writer2.Close();
                        }
                    }
                    return 0;
                }
                catch (Exception exception)
                {
                    // Prints the exception message, plus the inner exception's message if there is
                    // one, then exits with 1.
                    Console.WriteLine("\nXlsConv v1.0 - Erro\n> " + exception.Message);
                    if (exception.InnerException != null)
                    {
                        Console.WriteLine("> " + exception.InnerException.Message);
                    }
                    return 1;
                }
            }
            return 0;
        }
    }
}
