/*
 * Drives the calculator's MainWindow on Avalonia's headless platform and checks the two TextBlocks
 * named ExpressionDisplay and ResultDisplay. Input comes from raising Click on buttons found by
 * their caption, or from simulated key presses. The assembly attribute makes the headless xUnit
 * runner build the app from this class's BuildAvaloniaApp, which adds UseHeadless to the program's
 * own builder. Each test opens a fresh window, so no calculator state carries over between cases.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Tests.CalculatorTests))]

namespace Tests;

public class CalculatorTests
{
    public static AppBuilder BuildAvaloniaApp() => Calculator.Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private static Calculator.MainWindow Open()
    {
        var window = new Calculator.MainWindow();
        window.Show();
        return window;
    }

    // Clicks the buttons whose captions are the space-separated tokens, e.g. "2 + 3 =".
    private static void Click(Window window, string captions)
    {
        // Each token must match exactly one button's string content; Single throws when none or
        // several match, so a mistyped caption fails the test instead of being skipped.
        foreach (var caption in captions.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            window.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == caption)
                .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    private static (string? Expression, string? Result) Displays(Window window) =>
        (window.FindControl<TextBlock>("ExpressionDisplay")!.Text, window.FindControl<TextBlock>("ResultDisplay")!.Text);

    [AvaloniaTheory]
    [InlineData("2 + 3 * 4 =", "2 + 3 * 4 =", "14")]
    [InlineData("2 xⁿ 3 + 1 =", "2 ^ 3 + 1 =", "9")]
    [InlineData("3 ⁿ√x 8 =", "3 √ 8 =", "2")]
    [InlineData("5 x! =", "5! =", "120")]
    [InlineData("- 5 |x| =", "|-5| =", "5")]
    [InlineData("2 π =", "2π =", "6.28318530717959")]
    [InlineData("1 2 Del + 3 =", "1 + 3 =", "4")]
    [InlineData("9 + C 2 =", "2 =", "2")]
    [InlineData("5 |x| xⁿ 2 =", "|5| ^ 2 =", "25")]
    [InlineData("5 |x| + * 2 =", "|5| * 2 =", "10")]
    [InlineData("- π + 1 =", "-π + 1 =", "-2.14159265358979")]
    [InlineData("2 + 0 . 5 =", "2 + 0.5 =", "2.5")]
    public void ButtonsEnterAndEvaluateTheExpression(string captions, string expression, string result)
    {
        var window = Open();
        Click(window, captions);
        // Both displays are compared as one tuple, so a failure reports the expression and the
        // result together.
        Assert.Equal((expression, result), Displays(window));
    }

    [AvaloniaTheory]
    [InlineData("1 + - π =", "1 + -π =", "-2.14159265358979")]
    [InlineData("2 * π π =", "2 * ππ =", "19.7392088021787")]
    [InlineData("5 - 8 |x| =", "5 - |8| =", "-3")]
    [InlineData("3 * |x| 2 - 5 =", "3 * |2 - 5| =", "9")]
    [InlineData("- 5 |x| * - 3 |x| =", "|-5| * |-3| =", "15")]
    [InlineData("|x| 2 - 5 |x| =", "|2 - |5|| =", "3")]
    [InlineData("3 |x| x! x! =", "|3|!! =", "720")]
    [InlineData("5 |x| x! + 1 =", "|5|! + 1 =", "121")]
    public void PiAndBarsAfterAnOperatorAndFactorialAfterABar(string captions, string expression, string result) =>
        ButtonsEnterAndEvaluateTheExpression(captions, expression, result);

    [AvaloniaFact]
    public void KeyboardEntersTheExpression()
    {
        var window = Open();
        // D2 and NumPad3 check that both digit rows are accepted, and Enter evaluates like the "="
        // button.
        foreach (var key in new[] { Key.D2, Key.Add, Key.NumPad3, Key.Multiply, Key.D4, Key.Enter })
            window.KeyPress(key, RawInputModifiers.None, PhysicalKey.None, null);
        Assert.Equal(("2 + 3 * 4 =", "14"), Displays(window));
    }

    [AvaloniaFact]
    public void DivisionByZeroShowsAnErrorAndTheNextInputStartsClean()
    {
        var window = Open();
        Click(window, "1 / 0 =");
        // After an error the expression display holds the message, and the next digit clears it,
        // leaving an empty expression with the digit as the result.
        Assert.Equal("Chyba: Dělení nulou", Displays(window).Expression);
        Click(window, "7");
        Assert.Equal(("", "7"), Displays(window));
    }
}
