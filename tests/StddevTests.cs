/*
 * Runs the built Stddev program as a separate dotnet process, feeding numbers on standard input.
 * The tests check either the printed sample standard deviation, or the error text on standard
 * error together with empty standard output.
 */
using System.Diagnostics;
using Xunit;

namespace Tests;

public class StddevTests
{
    // Runs the built program with the given text on standard input.
    private static (string Output, string Error) Run(string input)
    {
        var start = new ProcessStartInfo("dotnet", typeof(Stddev.Stddev).Assembly.Location)
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using var process = Process.Start(start)!;
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        // Standard error is read asynchronously while standard output is read to the end, so
        // neither pipe can fill up and stall the child process.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output.Trim(), error.Result);
    }

    [Fact]
    public void PrintsTheSampleStandardDeviation() => Assert.Equal("1.4142135623730951", Run("2\t4\n").Output);

    [Theory]
    [InlineData("2 x 4", "Neplatny vstup")]
    [InlineData("5", "Pro vypocet jsou potreba nejmene 2 cisla")]
    public void RejectsBadInput(string input, string error)
    {
        var (output, stderr) = Run(input);
        Assert.Equal("", output);
        Assert.Equal(error, stderr.Trim());
    }
}
