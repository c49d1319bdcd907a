/*
 * Tests XlsConv by running its entry point through reflection with console output captured. A
 * four-sheet workbook must become one UTF-8 file per sheet, and a bad argument count or a missing
 * source must print messages and give exit codes 0 and 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NPOI.HSSF.UserModel;
using Xunit;

public class ProgramTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty temporary folder.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    static (int, string) Run(params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // The args array is the entry point's single parameter, and its return value is read as
        // the exit code.
        return ((int)Assembly.Load("XlsConv").EntryPoint.Invoke(null, [args]), output.ToString());
    }

    [Fact]
    public void ConvertWritesEachSheetAsTabSeparatedUtf8()
    {
        var book = new HSSFWorkbook();
        var row = book.CreateSheet("Vendas").CreateRow(0);
        row.CreateCell(0).SetCellValue("Ação");
        row.CreateCell(1).SetCellValue(42);
        row.CreateCell(2).SetCellValue("a\tb");
        book.CreateSheet("Vazia");
        book.CreateSheet("a~b").CreateRow(0).CreateCell(0).SetCellValue("x");
        book.CreateSheet("B2").CreateRow(1).CreateCell(1).SetCellValue("y");
        using (var file = File.Create(Path.Combine(folder, "book.xls"))) book.Write(file);

        Assert.Equal((0, ""), Run(Path.Combine(folder, "book.xls"), Path.Combine(folder, "data.csv")));
        // Each output is named from the destination's stem, a 1-based index and the sheet name,
        // with '~' in a name becoming '_'.
        string[] names = ["book.xls", "data~001~Vendas.txt", "data~002~Vazia.txt", "data~003~a_b.txt", "data~004~B2.txt"];
        Assert.Equal(names, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
        // The tab in "a\tb" forces quotes, the empty sheet gives an empty file, and B2's lone cell
        // yields a blank first row and a blank first column.
        string[] texts = ["Ação\t42\t\"a\tb\"\n", "", "x\n", "\t\n\ty\n"];
        for (int i = 0; i < 4; i++)
            Assert.Equal(Encoding.UTF8.GetBytes(texts[i]), File.ReadAllBytes(Path.Combine(folder, names[i + 1])));
    }

    [Fact]
    public void WrongArgumentCountPrintsUsage()
    {
        var (code, output) = Run("book.xls");
        Assert.Equal(0, code);
        Assert.Contains("Uso: XlsConv [origem.xls] [destino]", output);
    }

    [Fact]
    public void MissingSourcePrintsError()
    {
        var (code, output) = Run(Path.Combine(folder, "none.xls"), Path.Combine(folder, "data.csv"));
        Assert.Equal(1, code);
        Assert.Contains("XlsConv v1.0 - Erro\n> Could not find file", output);
    }
}
