/*
 * Turns button clicks and key presses into calculator input and keeps two text blocks in step: the
 * result display holds the operand being typed and the expression display holds what has been
 * committed. Both click and key handlers map their event to an input string for HandleInput, flash
 * the matching button and call AdjustDisplay. HandleInput edits the two texts, and on "="
 * ExecuteCalculation joins them, has MathUtilities.ParseExpression turn the text into operations
 * and runs them through EvaluateParsedOperations' operator stack. The two texts carry all
 * calculation state between inputs. Scroll events on the two viewers drive UpdateFade, which
 * toggles fade style classes.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Threading.Tasks;
using Mathlib;

namespace Calculator;

public partial class MainWindow : Window
{
    /// <summary>
    /// Longest run of trailing '!' allowed on the typed number: once it ends with five '!', further
    /// factorial input is ignored.
    /// </summary>
    private const int EMBEDDED_FACTORIAL_LIMIT = 5;
    
    // Explicitní deklarace polí pro odstranění varování CS8618 v režimu nullable
    private TextBlock _resultDisplay = null!;
    private TextBlock _expressionDisplay = null!;
    /// <summary>
    /// The viewers around the two displays. AdjustDisplay scrolls both to their right end, and
    /// their ScrollChanged events feed UpdateFade.
    /// </summary>
    private ScrollViewer _resultScroll = null!;
    private ScrollViewer _expressionScroll = null!;

    /// <summary>
    /// Names of buttons whose highlight is still running. A second flash started meanwhile would
    /// save the highlight colour as the background to restore.
    /// </summary>
    private readonly HashSet<string> _activeAnimations = new();

    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the XAML first, because the named controls exist only afterwards. The null-forgiving
    /// lookups assume the XAML defines all four names.
    /// </summary>
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);

        _resultDisplay = this.FindControl<TextBlock>("ResultDisplay")!;
        _expressionDisplay = this.FindControl<TextBlock>("ExpressionDisplay")!;
        _resultScroll = this.FindControl<ScrollViewer>("ResultScroll")!;
        _expressionScroll = this.FindControl<ScrollViewer>("ExpressionScroll")!;

        _resultScroll.ScrollChanged += (s, e) => UpdateFade(_resultScroll);
        _expressionScroll.ScrollChanged += (s, e) => UpdateFade(_expressionScroll);

        // Používáme SizeChanged místo Opened, aby se měřítko aktualizovalo při každé změně velikosti okna
        this.SizeChanged += (s, e) => AdjustDisplay();
    }

    /// <summary>
    /// Acts on a single input string, reading the current texts of both displays. Order matters: it
    /// resets after a result or error, then handles Del, a leading minus, the length cap, the
    /// decimal point and digits, then operators that act on the expression's tail, and finally the
    /// operator switch. Most branches write a display and return early.
    /// </summary>
    private void HandleInput(string input)
    {
        var numberText = _resultDisplay.Text ?? "";
        var calculationText = _expressionDisplay.Text ?? "";
        // Checks use the trimmed text because binary operators are stored with a trailing space,
        // e.g. "2 + ".
        var trimmedCalcText = calculationText.TrimEnd();

        // Reset po výsledku
        var opEnum = MathUtilities.ParseOperatorInput(input);
        // After a result, the expression is cleared. A non-operator input also resets the number
        // to 0, while an operator keeps the result as its left operand. Throughout this method,
        // Noop means the input is not an operator.
        if (trimmedCalcText.EndsWith('='))
        {
            calculationText = "";
            trimmedCalcText = "";
            if (opEnum == MathConstants.Operators.Noop)
            {
                numberText = "0";
            }
            SetHistory(calculationText, numberText);
        }
        // ExecuteCalculation writes errors as "Chyba: ..." or "Neočekávaná chyba". Such text is
        // cleared like C, and the input is then processed on the cleared state, except C, which
        // stops here.
        if (input == "C" || calculationText.StartsWith("Chyba") || calculationText.EndsWith("chyba"))
        {
            calculationText = trimmedCalcText = "";
            numberText = "0";
            SetHistory(calculationText, numberText);
            if(input == "C") return;
        }
        
        // Mazání (Del)
        if (input == "Del")
        {
            // A lone "-" is only a pending sign, so it reverts to 0. A number wrapped in bars
            // loses them, e.g. "|12|" gives "12" and "||" gives "0".
            if (numberText == "-")
                _resultDisplay.Text = "0";
            else if (numberText.Length >= 2 && numberText.StartsWith('|') && numberText.EndsWith('|'))
                _resultDisplay.Text = string.IsNullOrWhiteSpace(numberText[1..^1]) ? "0" : numberText[1..^1];
            else if (numberText == "0")
            {
                // With no number typed, Del edits the expression instead. A trailing operator is
                // removed and the last token returns to the display, e.g. "2 + 3 * " gives "2 + "
                // with "3".
                if (trimmedCalcText.Length > 0)
                {
                    if (trimmedCalcText.EndsWith('|'))
                        _expressionDisplay.Text = trimmedCalcText[..^1].TrimEnd();
                    else if (Array.IndexOf(MathConstants.SupportedOperators, trimmedCalcText[^1]) >= 0)
                    {
                        var cleanCalc = trimmedCalcText[..^1].TrimEnd();
                        var idx = cleanCalc.LastIndexOf(' ');
                        if (idx >= 0)
                            SetHistory($"{cleanCalc[..idx].TrimEnd()} ", cleanCalc[(idx + 1)..]);
                        else
                            SetHistory("", cleanCalc);
                    }
                    else if (trimmedCalcText[^1] == '0')
                        SetHistory(trimmedCalcText[..^1], numberText);
                }
            }
            else if (numberText.Length > 1)
                _resultDisplay.Text = numberText[..^1].Trim();
            else
                _resultDisplay.Text = "0";
            return;
        }
        
        // Záporné číslo za operátorem a hned proto znaménko -
        var endsWithOperator = trimmedCalcText.Length > 0 && Array.IndexOf(MathConstants.SupportedOperators, trimmedCalcText[^1]) >= 0;
        // With 0 displayed, "-" starts a negative number rather than a subtraction if the
        // expression is empty, ends with an operator, or has an odd number of bars. Splitting by
        // '|' then yields an even count of parts, meaning an open bar.
        if (input == "-")
        {
            // A second "-" on a bare sign turns the expression's trailing operator into
            // subtraction, e.g. "2 * " gives "2 - " with "0". Otherwise it is ignored.
            if (numberText == "-")
            {
                if (endsWithOperator)
                    SetHistory($"{trimmedCalcText[..^1].TrimEnd()} - ", "0");
                return;
            }
            if (numberText == "0" && ((trimmedCalcText.Length == 0 || calculationText.Split('|').Length % 2 == 0) || endsWithOperator))
            {
                _resultDisplay.Text = "-";
                return;
            }
        }
        
        // Omezení
        if (numberText.Length > 20 && (opEnum == MathConstants.Operators.Noop || opEnum == MathConstants.Operators.Pi))
            return;
        
        // A '0' that the 0 key left on the expression returns to the display once the number goes
        // on, e.g. "2 + 0" with "." gives "2 + " with "0.", and with 5 gives "2 + " with 5.
        if (numberText == "0" && (input == "." || input != "0" && int.TryParse(input, out _)) && calculationText.Length > 1 && calculationText[^1] == '0' && calculationText[^2] is ' ' or '|')
            SetHistory(calculationText[..^1], numberText);

        // Logika pro desetinnou tečku
        if (input == ".")
        {
            // π and '!' close an operand, so no point may follow them.
            if (numberText.EndsWith('π') || numberText.EndsWith('!')) return;
            // Only the part after the last operator character is checked for an existing point. If
            // that part is empty, "0." is appended instead of ".".
            var lastOpIndex = numberText.LastIndexOfAny(MathConstants.SupportedOperators);
            var currentPart = lastOpIndex != -1 ? numberText[(lastOpIndex + 1)..] : numberText;
            if (!currentPart.Contains('.'))
            {
                _resultDisplay.Text += string.IsNullOrEmpty(currentPart) ? "0." : ".";
            }
            return;
        }

        // Číslice
        if (int.TryParse(input, out _))
        {
            // The 0 key on a bare 0 toggles a '0' at the end of a non-empty expression, e.g. "2 +
            // " gives "2 + 0" and pressing again gives "2 + ".
            if (numberText == "0" && input == "0")
            {
                if (calculationText.Length > 0 && calculationText[^1] != '0')
                    SetHistory(calculationText + "0", "0");
                else if (calculationText.Length > 0 && calculationText[^1] == '0')
                    SetHistory(calculationText[..^1], "0");
                return;
            }
            // A digit replaces a current part of exactly "0" and otherwise appends, e.g. "0" with
            // 7 gives "7" and "12" with 7 gives "127".
            var lastOpIndex = numberText.LastIndexOfAny(MathConstants.SupportedOperators);
            var currentPart = lastOpIndex != -1 ? numberText[(lastOpIndex + 1)..] : numberText;
            _resultDisplay.Text = currentPart == "0" 
                ? (lastOpIndex == -1 ? input : numberText[..(lastOpIndex + 1)] + input) 
                : numberText + input;
            return;
        }

        // Diskrétní blokování faktoriálu
        if (opEnum == MathConstants.Operators.Fact && numberText.EndsWith(new string('!', EMBEDDED_FACTORIAL_LIMIT))) return;

        // Diskrétní swap operátoru
        if (numberText == "0" && trimmedCalcText.Length > 0)
        {
            // With no number typed, operators act on the expression's tail. Inputs that none of
            // the branches below take fall through to the switch.
            var lastChar = trimmedCalcText[^1];
            // A trailing closing bar (an even bar count) or '!' stops a new binary operator from
            // replacing it. In that case the operator is appended after it instead.
            var endsWithClosedOperand = lastChar == '!' || (lastChar == '|' && trimmedCalcText.Split('|').Length % 2 == 1);
            var isBinaryOperator = opEnum is MathConstants.Operators.Mul or MathConstants.Operators.Add or 
                MathConstants.Operators.Sub or MathConstants.Operators.Div or 
                MathConstants.Operators.Pow or MathConstants.Operators.YRoot;
            // A '!' after a closed bar or another '!' joins the expression, e.g. "|5|" gives "|5|!".
            if (opEnum == MathConstants.Operators.Fact && endsWithClosedOperand)
            {
                _expressionDisplay.Text = trimmedCalcText + (char)opEnum;
                return;
            }
            // Replaces the trailing operator, e.g. "2 + " with "*" gives "2 * ".
            if (isBinaryOperator && endsWithOperator && !endsWithClosedOperand)
            {
                _expressionDisplay.Text = $"{trimmedCalcText[..^1].TrimEnd()} {(char)opEnum} ";
                return;
            }
            
            if (isBinaryOperator)
            {
                // Appends after a closed operand, e.g. "|5|" with "+" gives "|5| + ".
                _expressionDisplay.Text = $"{trimmedCalcText} {(char)opEnum} ";
                return;
            }
        }

        switch (opEnum)
        {
            case MathConstants.Operators.Fact:
                // A trailing point is dropped before '!', e.g. "5." gives "5!".
                if (numberText.EndsWith('.')) _resultDisplay.Text = numberText[..^1];
                _resultDisplay.Text += (char)opEnum;
                break;
            case MathConstants.Operators.Abs:
                if (numberText != "0" && numberText != "-")
                {
                    // An odd bar count with the bar last means a bar was just opened. It is
                    // removed because the number gets its own pair, e.g. "2 + |" with "5" gives "2
                    // + " and "|5|".
                    if (trimmedCalcText.EndsWith('|') && trimmedCalcText.Split('|').Length % 2 == 0)
                    {
                        _expressionDisplay.Text = trimmedCalcText[..^1];
                    }
                    _resultDisplay.Text = numberText.StartsWith('|') && numberText.EndsWith('|') ? numberText : $"|{numberText}|";
                }
                else
                {
                    // With no number, the key toggles a bar at the end of the expression, and a
                    // lone "|" becomes empty. It returns before the commit below, so the display
                    // stays untouched.
                    _expressionDisplay.Text = calculationText.EndsWith('|')
                        ? (calculationText == "|" ? "" : calculationText[..^1])
                        : (calculationText.Length == 0 ? "|" : calculationText + "|");
                    return;
                }
                break;
            case MathConstants.Operators.Pi:
                // π replaces a bare 0 and otherwise is appended, e.g. "2" gives "2π".
                _resultDisplay.Text = numberText == "0" ? "π" : numberText + "π";
                break;
            case MathConstants.Operators.Eq:
                // Returns because ExecuteCalculation writes both displays itself.
                ExecuteCalculation();
                return;
            case MathConstants.Operators.Mul or MathConstants.Operators.Add or 
                 MathConstants.Operators.Sub or MathConstants.Operators.Div or 
                 MathConstants.Operators.Pow or MathConstants.Operators.YRoot:
                _resultDisplay.Text += $" {(char)opEnum} ";
                break;
        }
        // Operators other than π and '!' commit the number: display text joins the expression and
        // the display resets, e.g. "" with "12" and "+" gives "12 + " with "0".
        if (opEnum != MathConstants.Operators.Noop && opEnum != MathConstants.Operators.Pi && opEnum != MathConstants.Operators.Fact)
            SetHistory(_expressionDisplay.Text + _resultDisplay.Text, "0");
    }

    /// <summary>
    /// async void, so callers do not wait. The button shows a grey background for 100 ms and then
    /// gets back the brush saved before.
    /// </summary>
    private async void HighlightButton(string buttonName)
    {
        if (_activeAnimations.Contains(buttonName)) return;
        var btn = this.FindControl<Button>(buttonName);
        if (btn == null) return;

        _activeAnimations.Add(buttonName);
        var originalBackground = btn.Background;
        btn.Background = Brush.Parse("#505050");
        await Task.Delay(100);
        btn.Background = originalBackground;
        _activeAnimations.Remove(buttonName);
    }

    /// <summary>
    /// The button's content text is the input string, so labels must match what HandleInput and
    /// ParseOperatorInput recognise. AdjustDisplay runs even when the sender is not a button.
    /// </summary>
    public void OnButtonClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button clickedButton && clickedButton.Content != null)
        {
            HandleInput(clickedButton.Content.ToString()!);
            if (!string.IsNullOrEmpty(clickedButton.Name))
            {
                HighlightButton(clickedButton.Name);
            }
        }
        AdjustDisplay();
    }

    public void OnKeyDown(object? sender, KeyEventArgs e)
    {
        // Maps keys to the same strings the button labels carry, plus the button to flash, e.g. F
        // gives "x!" on BtnFact. Unmapped keys give empty strings and are left unhandled.
        var (input, buttonName) = e.Key switch
        {
            Key.NumPad0 or Key.D0 => ("0", "Btn0"),
            Key.NumPad1 or Key.D1 => ("1", "Btn1"),
            Key.NumPad2 or Key.D2 => ("2", "Btn2"),
            Key.NumPad3 or Key.D3 => ("3", "Btn3"),
            Key.NumPad4 or Key.D4 => ("4", "Btn4"),
            Key.NumPad5 or Key.D5 => ("5", "Btn5"),
            Key.NumPad6 or Key.D6 => ("6", "Btn6"),
            Key.NumPad7 or Key.D7 => ("7", "Btn7"),
            Key.NumPad8 or Key.D8 => ("8", "Btn8"),
            Key.NumPad9 or Key.D9 => ("9", "Btn9"),
            Key.Add or Key.OemPlus => ("+", "BtnAdd"),
            Key.Subtract or Key.OemMinus => ("-", "BtnSub"),
            Key.Multiply => ("*", "BtnMul"),
            Key.Divide => ("/", "BtnDiv"),
            Key.Enter => ("=", "BtnEqual"),
            Key.Escape => ("C", "BtnC"),
            Key.Decimal or Key.OemComma or Key.OemPeriod => (".", "BtnDot"),
            Key.Back or Key.Delete => ("Del", "BtnDel"),
            Key.F => ("x!", "BtnFact"),
            Key.A => ("|x|", "BtnAbs"),
            Key.N => ("ⁿ√x", "BtnYRoot"),
            Key.Y => ("xⁿ", "BtnPow"),
            Key.P => ("π", "BtnPi"),
            _ => (string.Empty, string.Empty)
        };

        if (!string.IsNullOrEmpty(input))
        {
            HandleInput(input);
            if (!string.IsNullOrEmpty(buttonName))
            {
                HighlightButton(buttonName);
            }
            e.Handled = true;
        }
        AdjustDisplay();
    }

    /// <summary>
    /// Writes both displays together. The null check covers calls made before InitializeComponent
    /// has assigned the fields.
    /// </summary>
    public void SetHistory(string history, string display)
    {
        if (_expressionDisplay != null && _resultDisplay != null)
        {
            _expressionDisplay.Text = history;
            _resultDisplay.Text = display;
        }
    }

    /// <summary>
    /// Looks up the OpPriority member with the same name as the operator. Operators with no such
    /// member get int.MaxValue, and a lower value binds tighter in the evaluation loop.
    /// </summary>
    private static int GetPriority(MathConstants.Operators op)
    {
        if (!Enum.TryParse(op.ToString(), out MathConstants.OpPriority priority))
            return int.MaxValue;
        return (int)priority;
    }

    /// <summary>
    /// Works in two phases. The operations are flattened, in OperationIndex order, into a list of
    /// numbers and operators, which two stacks then evaluate by priority. Integer results stay
    /// BigInteger while exact and fall back to double otherwise.
    /// </summary>
    private static string EvaluateParsedOperations(List<MathUtilities.Operation> operations)
    {
        if (operations.Count == 0) throw new InvalidOperationException("Neplatný výraz.");
        
        // Sorts the caller's list in place.
        operations.Sort((a, b) => a.OperationIndex.CompareTo(b.OperationIndex));

        var tokens = new List<object>();
        bool isFirstToken = true;

        foreach (var op in operations)
        {
            // Only the first operation supplies its left operand. Later ones add an operator and
            // right operand, so neighbouring operations share the number between them. A leading
            // factorial uses FactorialNumber.
            if (isFirstToken)
            {
                if (op.Operator == MathConstants.Operators.Fact && op.FactorialNumber.HasValue)
                    tokens.Add(op.FactorialNumber.Value); // Předloží se jako číslo před operátor
                else if (op.Number1.HasValue)
                    tokens.Add(op.Number1.Value);
                
                isFirstToken = false;
            }

            // A factorial adds only its operator, since its operand is the number before it.
            if (op.Operator == MathConstants.Operators.Fact)
            {
                tokens.Add(MathConstants.Operators.Fact);
                continue;
            }

            if (op.Operator is MathConstants.Operators.Eq or MathConstants.Operators.Abs or MathConstants.Operators.Pi)
            {
                tokens.Add(op.Operator);
            }
            else
            {
                tokens.Add(op.Operator);
                // A Noop is added where an operation opens a bar, working as an opening
                // parenthesis before the right operand.
                if (op.OpensAbs) tokens.Add(MathConstants.Operators.Noop); // Otevírací | jako závorka
                if (op.Number2.HasValue) tokens.Add(op.Number2.Value); // Běžný bezpečný pravý vstup
            }
        }
        
        // Values are boxed BigInteger or double.
        var values = new Stack<object>();
        var operatorsStack = new Stack<MathConstants.Operators>();

        // Pops one operator and applies it to the value stack. An empty operator stack does
        // nothing.
        void ApplyOperator()
        {
            if (operatorsStack.Count == 0) return;
            var op = operatorsStack.Pop();

            if (op == MathConstants.Operators.Fact || op == MathConstants.Operators.Abs || op == MathConstants.Operators.Pi)
            {
                var num = values.Count > 0 ? values.Pop() : null;
                if (op == MathConstants.Operators.Fact)
                {
                    // A factorial needs an integer. A double is accepted only when finite and
                    // whole, e.g. 5.0 becomes 5 and 2.5 throws.
                    if (num == null) throw new InvalidOperationException("Chybí operand faktoriálu.");
                    BigInteger bIntVal;
                    if (num is BigInteger b) bIntVal = b;
                    else if (num is double d && !double.IsNaN(d) && !double.IsInfinity(d) && d == Math.Truncate(d)) bIntVal = new BigInteger(d);
                    else throw new InvalidOperationException("Faktoriál lze počítat pouze z celých kladných čísel.");
                    values.Push(Mathlib.MathUtilities.Calculate(bIntVal, null, MathConstants.Operators.Fact));
                }
                else if (op == MathConstants.Operators.Abs)
                {
                    if (num is BigInteger bAbs) values.Push(Mathlib.MathUtilities.Calculate(bAbs, null, MathConstants.Operators.Abs));
                    else values.Push(Mathlib.MathUtilities.Calculate(new MathUtilities.Operation { Number1 = (double?)num, Operator = MathConstants.Operators.Abs }));
                }
                else if (op == MathConstants.Operators.Pi)
                {
                    var bPi = (num is BigInteger biPi ? (double?)biPi : (double?)num);
                    values.Push(Mathlib.MathUtilities.Calculate(new MathUtilities.Operation { Number1 = bPi, Operator = MathConstants.Operators.Pi }));
                }
                return;
            }

            if (op == MathConstants.Operators.Eq) return;

            // The right operand is popped first because it was pushed last.
            var right = values.Count > 0 ? values.Pop() : null;
            var left = values.Count > 0 ? values.Pop() : null;

            // The exact integer path covers these five operators. Division must divide evenly and
            // powers need a non-negative exponent, e.g. 6/3 stays 2, while 7/2 and 2^-1 go to
            // double. YRoot and non-integer operands always use double.
            if (op is MathConstants.Operators.Add or MathConstants.Operators.Sub or MathConstants.Operators.Mul or 
                      MathConstants.Operators.Div or MathConstants.Operators.Pow && 
                TryGetBigInteger(left, out var l) && TryGetBigInteger(right, out var r))
            {
                if (op != MathConstants.Operators.Div || (r != 0 && l % r == 0))
                {
                    if (op != MathConstants.Operators.Pow || r >= 0)
                    {
                        values.Push(Mathlib.MathUtilities.Calculate(l, r, op));
                        return;
                    }
                }
            }

            // BigInteger operands become double, and a missing operand stays null.
            var lDouble = (left is BigInteger biL ? (double?)biL : (double?)left);
            var rDouble = (right is BigInteger biR ? (double?)biR : (double?)right);
            values.Push(Mathlib.MathUtilities.Calculate(new MathUtilities.Operation { Number1 = lDouble, Number2 = rDouble, Operator = op, OperationIndex = 0 }));
        }
        
        foreach (var token in tokens)
        {
            if (token is double d)
            {
                values.Push(d);
            }
            else if (token is BigInteger b)
            {
                values.Push(b);
            }
            else if (token is MathConstants.Operators op)
            {
                // Noop marks a bar opened after a binary operator. It is stacked without applying
                // anything, and its int.MaxValue priority stops every later operator like an
                // opening parenthesis until the closing bar removes it.
                int currentPriority = (op == MathConstants.Operators.Abs) ? 100 : op == MathConstants.Operators.Noop ? -1 : GetPriority(op);

                // The top operator is applied while its priority is not above the incoming one, so
                // equal priorities go left to right, e.g. 2 - 3 - 1 gives (2 - 3) - 1.
                while (operatorsStack.Count > 0)
                {
                    if (GetPriority(operatorsStack.Peek()) > currentPriority) break;
                    ApplyOperator();
                }
                // The bar that closes a barred group removes its Noop marker before being stacked.
                if (op == MathConstants.Operators.Abs && operatorsStack.Count > 0 && operatorsStack.Peek() == MathConstants.Operators.Noop)
                    operatorsStack.Pop();
                operatorsStack.Push(op);
            }
        }
        
        while (operatorsStack.Count > 0) ApplyOperator();
        
        // No value left gives 0.0.
        var result = values.Count > 0 ? values.Pop() : 0.0;
        if (result is BigInteger finalBig)
        {
            // Results longer than 15 characters switch to E6 notation, e.g. 20! =
            // 2432902008176640000 gives "2.432902E+018".
            return finalBig.ToString().Length > 15 ? finalBig.ToString("E6", System.Globalization.CultureInfo.InvariantCulture) : finalBig.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        // G15 keeps up to 15 significant digits, and the invariant culture always prints '.' as
        // the decimal separator.
        return ((double)result).ToString("G15", System.Globalization.CultureInfo.InvariantCulture);
    }

    // Pomocná statická funkce pro bezpečný převod typu 'object' na BigInteger
    internal static bool TryGetBigInteger(object? v, out BigInteger b)
    {
        if (v is BigInteger val)
        {
            b = val;
            return true;
        }
        // Transparentní přijetí celočíselného double pro symetrii
        if (v is double d && !double.IsNaN(d) && !double.IsInfinity(d) && d == Math.Truncate(d))
        {
            b = new BigInteger(d);
            return true;
        }
        b = default;
        return false;
    }

    public void ExecuteCalculation()
    {
        var targetNumberStr = (_resultDisplay.Text ?? "0").Trim();
        var formula = (_expressionDisplay.Text ?? string.Empty).Trim();
        
        string fullExpression;
        
        // With an empty expression, or one that already ends with "=", only the displayed number
        // is evaluated.
        if (!string.IsNullOrWhiteSpace(formula) && !formula.EndsWith("="))
        {
            var lastChar = formula[^1];
            var isOperator = lastChar is '*' or '+' or '-' or '/' or '^' or '√';
            var hasFactorialOrPi = lastChar == '!' || lastChar == 'π';
            
            // A displayed 0 is left out after a closed tail, e.g. "|5|" with "0" evaluates "|5|".
            // After a trailing operator it is used, giving "2 + 0".
            if (targetNumberStr == "0" && (hasFactorialOrPi || !isOperator))
            {
                fullExpression = formula;
            }
            else
            {
                // No space follows a bar, e.g. "2 + |" with "5" gives "2 + |5".
                fullExpression = lastChar == '|'
                    ? (formula + targetNumberStr).Trim()
                    : (formula + " " + targetNumberStr).Trim();
            }
        }
        else fullExpression = targetNumberStr;

        // Each exception type writes its own header to the expression and its message to the
        // display. Every header starts with "Chyba" or ends with "chyba", which HandleInput treats
        // as a reset.
        try
        {
            // Because the parser takes the text by ref, the history shows it as it is after
            // parsing.
            var operations = MathUtilities.ParseExpression(ref fullExpression);
            var singleFinalResult = EvaluateParsedOperations(operations);
            // The trailing "=" tells HandleInput on the next input that a result is shown.
            SetHistory(fullExpression + " =", singleFinalResult);
        }
        catch (DivideByZeroException ex) { SetHistory("Chyba: Dělení nulou", ex.Message); }
        catch (OverflowException ex) { SetHistory("Chyba: Rozsah", ex.Message); }
        catch (ArgumentException ex) { SetHistory("Chyba: Neplatný vstup", ex.Message); }
        catch (FormatException ex) { SetHistory("Chyba: Formát", ex.Message); }
        catch (Exception ex) { SetHistory("Neočekávaná chyba", ex.Message); }
    }

    /// <summary>
    /// Measures the text at 62 px and, if too wide, scales the font down proportionally, then
    /// floors and clamps it to 15–62. E.g. text 600 wide in 300 gives 31. Before layout, when the
    /// bounds are 0, the window width minus 60 is used.
    /// </summary>
    private void AdjustDisplay()
    {
        if (_resultDisplay == null || _resultScroll == null || string.IsNullOrEmpty(_resultDisplay.Text)) return;

        var text = _resultDisplay.Text;
        var availableWidth = _resultScroll.Bounds.Width > 0 
            ? _resultScroll.Bounds.Width 
            : this.Width - 60;

        var formattedText = new FormattedText(
            text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            new Typeface(_resultDisplay.FontFamily, _resultDisplay.FontStyle, _resultDisplay.FontWeight),
            62,
            _resultDisplay.Foreground);

        double newFontSize = 62.0;

        if (formattedText.Width > availableWidth)
        {
            var scale = availableWidth / formattedText.Width;
            newFontSize = Math.Clamp(Math.Floor(62.0 * scale), 15.0, 62.0);
        }

        _resultDisplay.FontSize = newFontSize;

        // Posted at Background priority so it runs after pending layout has updated the extents.
        // It scrolls both lines to their right end to keep the latest input visible.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            var resultOffsetX = Math.Max(0, _resultScroll.Extent.Width - _resultScroll.Viewport.Width);
            _resultScroll.Offset = new Avalonia.Vector(resultOffsetX, 0);

            if (_expressionScroll != null)
            {
                var exprOffsetX = Math.Max(0, _expressionScroll.Extent.Width - _expressionScroll.Viewport.Width);
                _expressionScroll.Offset = new Avalonia.Vector(exprOffsetX, 0);
            }
        }, Avalonia.Threading.DispatcherPriority.Background);
    }

    /// <summary>
    /// Sets the fade classes the styles use. Content no more than 1 px wider than the viewport gets
    /// neither class. Otherwise the left fade shows once scrolled past 1 px and the right fade
    /// until within 1 px of the end, e.g. extent 500, viewport 300 and offset 200 give the left
    /// fade only.
    /// </summary>
    private static void UpdateFade(ScrollViewer? scroll)
    {
        if (scroll == null) return;
        var maxScroll = scroll.Extent.Width - scroll.Viewport.Width;
        if (maxScroll <= 1)
        {
            scroll.Classes.Remove("HasLeftFade");
            scroll.Classes.Remove("HasRightFade");
            return;
        }
        if (scroll.Offset.X > 1) scroll.Classes.Add("HasLeftFade"); else scroll.Classes.Remove("HasLeftFade");
        if (scroll.Offset.X < (maxScroll - 1)) scroll.Classes.Add("HasRightFade"); else scroll.Classes.Remove("HasRightFade");
    }
}
