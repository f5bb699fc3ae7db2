/*
 * Turns a text expression into a flat list of Operation steps and evaluates single steps.
 * ParseExpression removes spaces, adds any missing closing absolute-value bars, then walks the
 * text with parseStringToNumber and emits one step per operator in reading order. Each binary
 * step's right operand is copied as the next step's left operand, so neighbouring steps share a
 * number. The two Calculate overloads evaluate one step each, doubles through the checked
 * MathOperations methods and BigInteger for integer work including factorial. ParseOperatorInput
 * maps button labels to operators.
 */
using System.Globalization;
using System.Numerics;

namespace Mathlib
{
    public class MathUtilities
    {
        /// <summary>
        /// One parsed step. Binary operators fill Number1 and Number2; Pi, Abs and Eq use only
        /// Number1; Fact uses FactorialNumber. OperationIndex numbers the steps from 0 in the order
        /// they appear. OpensAbs marks a binary step whose right operand opens a bar, e.g. "3*|2-5|".
        /// </summary>
        public struct Operation
        {
            public double? Number1;
            public double? Number2;
            /// <summary>
            /// Stays null for a chained factorial such as the second '!' in "5!!", which carries no
            /// operand of its own.
            /// </summary>
            public BigInteger? FactorialNumber;
            public BigInteger OperationIndex;

            public MathConstants.Operators Operator;
            public bool OpensAbs;
            
            /// <summary>
            /// Builds a factorial step for an integer operand; both double operands stay null.
            /// </summary>
            public Operation(BigInteger fNumber,BigInteger opIndex)
            {
                Number1 = null;
                Number2 = null;
                FactorialNumber = fNumber;
                Operator = MathConstants.Operators.Fact;
                OperationIndex = opIndex;
            }
        }
        /// <summary>
        /// Parsuje řětezec na jednotlivé operace
        /// </summary>
        /// <param name="s">Řetezec k parsování</param>
        /// <returns>List operací uložených ve struct Operation</returns>
        public static List<Operation> ParseExpression(ref string s)
        {
            // π counts as an operator here even though it is not in SupportedOperators, so a π
            // written after a number becomes its own step.
            static bool IsOperator(char a) => MathConstants.SupportedOperators.Contains(a) || a == (char)MathConstants.Operators.Pi;
            // Rejects null, empty and whitespace-only input before any parsing.
            if(string.IsNullOrWhiteSpace(s))
                throw new ArgumentException("Výraz nesmí být prázdný", nameof(s));
        
            // Only the space character is removed; any other whitespace stays in the text and
            // later makes parsing throw.
            string withoutSpaces = s.Replace(" ", "");
            int openedAbsBrackets = 0;
            // Starts as true so that a bar at the very start of the expression opens.
            bool willBeOpeningAbs = true;
            for (int i = 0; i < withoutSpaces.Length; i++)
            {
                char c = withoutSpaces[i];
                if (c == '|')
                {
                    // Adjacent bars, as in "|5||", are rejected.
                    if (i > 0 && withoutSpaces[i-1] == '|') throw new FormatException("Neplatný formát operace Abs");
                    // A bar does not update willBeOpeningAbs, so after a closing bar the flag
                    // keeps the value set by the character before it.
                    if (willBeOpeningAbs) openedAbsBrackets++;
                    else openedAbsBrackets--;
                    continue;
                } 
        
                // A bar opens at the start or after a binary operator and closes after anything
                // else; in "3*|2-5|" the first bar opens after '*' and the last closes after '5',
                // leaving the count at 0.
                if (IsOperator(c) && c != (char)MathConstants.Operators.Fact && 
                    c != (char)MathConstants.Operators.Pi && c != (char)MathConstants.Operators.Eq)
                    willBeOpeningAbs = true;
                else willBeOpeningAbs = false;
            }

            // Doplnění zpátky uzavřených závorek |x|
            if (openedAbsBrackets > 0) withoutSpaces += new string('|', openedAbsBrackets);
            // s is passed by reference, so the caller gets the expression with the missing bars
            // appended, e.g. "3*|2-5" comes back as "3*|2-5|"; surplus closing bars leave the
            // count negative and nothing is added.
            if (openedAbsBrackets > 0) s += new string('|', openedAbsBrackets);
            List<Operation> operations = new List<Operation>();
            BigInteger operationIndex = 0;
            int index = 0;
            // index walks this span and is advanced by parseStringToNumber as it consumes each
            // token.
            ReadOnlySpan<char> expressionSpan = withoutSpaces.AsSpan();
            // Leading π characters of the first token become Pi steps, and current is cut to what
            // follows them. For example, "π" gives a null leftNum and one Pi step, which Calculate
            // treats as 1·π, while a leading minus makes leftNum -1, so "-π" gives -1·π.
            double? leftNum = parseStringToNumber(true, ref index, expressionSpan, out string current);
            if (leftNum == null && current.StartsWith("-π", StringComparison.Ordinal)) { leftNum = -1; current = current[1..]; }
            for (int i = 0; i < current.Length; i++)
            {
                if (current[i] == (char)MathConstants.Operators.Pi)
                {
                    operations.Add(new Operation()
                    {
                        Number1 = leftNum,
                        Operator = MathConstants.Operators.Pi,
                        OperationIndex = operationIndex++
                    });
                }
                else
                {
                    // current keeps the text from its first non-π character; a plain token such as
                    // "5" is unchanged and serves as the operand if a '!' follows.
                    current = current.Substring(i, current.Length - i);
                    break;
                }
            }
            // A lone number or run of π ends here with one Eq step carrying the value, e.g. "7"
            // gives Eq with Number1 = 7.
            if(index >= withoutSpaces.Length)
            {
                operations.Add(new Operation()
                {
                    Number1 = leftNum,
                    Operator = MathConstants.Operators.Eq
                });
                return operations;
            }

            while (index < withoutSpaces.Length)
            {
                // Each step must begin with an operator character, so "2(3)" stops at '(' and
                // throws.
                if (!IsOperator(withoutSpaces[index])) throw new InvalidOperationException("Neplatný výraz: " + s);
                // The character casts directly to the operator because the enum values are the
                // character codes.
                MathConstants.Operators currentOp = (MathConstants.Operators)withoutSpaces[index++];

                // Specialita: Když je faktorial, tak tam není operátor, jenom tam má být uvedeno '!' za číslem
                if (currentOp == MathConstants.Operators.Fact)
                {
                    // Tohle kontroluje, jestli je před operací faktoriál double, aby se dal napsat sytnaktický cukr (5!! => (5!)!
                    if (withoutSpaces[index - 2] == '!')
                        operations.Add(new Operation
                        {
                            Operator = MathConstants.Operators.Fact,
                            OperationIndex = operationIndex++
                        }); 
                    else
                    {
                        // A fraction made only of zeros is dropped, so "5.0!" and "5.00!" use 5,
                        // while "5.5!" keeps "5.5" and fails the integer parse below.
                        string[] numberParts = current.Split('.');
                        if (numberParts.Length > 1 && BigInteger.TryParse(numberParts[1], CultureInfo.InvariantCulture, out BigInteger fraction) && fraction == 0)
                            current = numberParts[0];
                        // current holds the last number token read, either the first one or the
                        // right operand of the previous binary step, so in "2+3!" the factorial
                        // takes 3.
                        if (!BigInteger.TryParse(current, CultureInfo.InvariantCulture, out BigInteger intLeftHand))
                            throw new FormatException("Neplatné první číslo: " + current);
                        operations.Add(new Operation(intLeftHand, operationIndex++));
                    }
                }
                // Jakýkoli binární operátor
                else 
                {
                    double? rightNum;
                    switch (currentOp)
                    {
                        // A closing bar, a π written after a number, or '=' takes leftNum as its
                        // only operand and clears it; in "2π+1" the Pi step gets 2 and the
                        // following Add step has a null Number1.
                        case MathConstants.Operators.Abs:
                        case MathConstants.Operators.Pi:
                        case MathConstants.Operators.Eq:
                            operations.Add(new Operation()
                            {
                                Number1 = leftNum,
                                Number2 = null,
                                Operator = currentOp,
                                OperationIndex = operationIndex++
                            });
                            leftNum = null;
                            continue;

                    }

                    // An operator as the last character, as in "3+", has no right operand.
                    if (index >= withoutSpaces.Length) throw new InvalidOperationException("Chybí druhý operand pro operátor: " + s);

                    // Checked before parseStringToNumber skips the bar, since the returned token
                    // never contains it.
                    bool opensAbs = withoutSpaces[index] == '|';
                    // current now holds the right operand's text, which a following '!' uses as
                    // its operand.
                    rightNum = parseStringToNumber(false, ref index, expressionSpan, out current); 
                    // A token made only of π, with an optional leading minus, is ±π to the number
                    // of π, e.g. "2*ππ" gives Mul with Number2 = π².
                    if (rightNum == null && current.TrimStart('-').Trim((char)MathConstants.Operators.Pi).Length == 0)
                        rightNum = MathOperations.Mul(current.StartsWith('-') ? -1 : 1, MathOperations.Pow(MathConstants.PI, current.TrimStart('-').Length));

                    operations.Add(new Operation()
                    {
                        Number1 = leftNum,
                        Number2 = rightNum,
                        Operator = currentOp,
                        OperationIndex = operationIndex++,
                        OpensAbs = opensAbs
                    });
            
                    // The right operand becomes the next step's left operand, so "1+2*3" yields
                    // Add(1, 2) and Mul(2, 3) with indices 0 and 1; ParseExpression itself applies
                    // no priority.
                    leftNum = rightNum;
                }
            }
            
            return operations;
        }

        /// <summary>
        /// Ověřuje, jestli jsou operandy ve výrazu nulové
        /// </summary>
        /// <param name="op">Proměná typu Operation, která se bude vyhodnocovat</param>
        /// <exception cref="ArgumentNullException">Operand je neplatný (null)</exception>
        private static void ValidateBinaryOperands(Operation op)
        {
            // Calculate calls this only for the six binary operators; both operands must then be
            // present.
            if (!op.Number1.HasValue || !op.Number2.HasValue)
                throw new ArgumentNullException(nameof(op), "Neplatný číslicový vstup");
        }
        public static double Calculate(Operation op)
        {
            // Nulls become 0 only after the binary check, so a 0 from null can reach Eq; Abs and
            // Pi test Number1 themselves.
            double num1 = op.Number1 ?? 0;
            double num2 = op.Number2 ?? 0;

            if (op.Operator is MathConstants.Operators.Add or MathConstants.Operators.Sub or MathConstants.Operators.Mul
                or MathConstants.Operators.Div or MathConstants.Operators.Pow or MathConstants.Operators.YRoot)
                ValidateBinaryOperands(op);

            // YRoot passes Number1 as the index and Number2 as the radicand, so a step 3 √ 8
            // returns 2. A Pi step with a null Number1 is a bare π. Fact and Noop reach the
            // default arm and throw; factorial is handled by the BigInteger overload.
            return op.Operator switch
            {
                MathConstants.Operators.Add => MathOperations.Add(num1, num2),
                MathConstants.Operators.Sub => MathOperations.Sub(num1, num2),
                MathConstants.Operators.Mul => MathOperations.Mul(num1, num2),
                MathConstants.Operators.Div => MathOperations.Div(num1, num2),
                MathConstants.Operators.Pow => MathOperations.Pow(num1, num2),
                MathConstants.Operators.YRoot => MathOperations.YRoot(num1, num2),
                MathConstants.Operators.Abs => op.Number1 == null ? throw new ArgumentNullException(nameof(op), "Neplatný číslicový vstup") : 
                    MathOperations.Abs(num1),
                MathConstants.Operators.Pi => MathOperations.Mul(op.Number1 != null ? num1 : 1, MathConstants.PI),
                MathConstants.Operators.Eq => num1,
                _ => throw new InvalidOperationException("Neplatná operace: " + op.Operator + " (" + nameof(op.Operator) + ")")
            };
        }
        /// <summary>
        /// Integer counterpart of the double Calculate. Div truncates toward zero as
        /// BigInteger.Divide does, e.g. 7/2 gives 3, and throws on a zero divisor. number2 is
        /// ignored for Eq, Abs and Fact; YRoot, Pi and Noop throw.
        /// </summary>
        public static BigInteger Calculate(BigInteger number1, BigInteger? number2, MathConstants.Operators op)
        {
            // Pow also needs number2 to fit an int; a negative exponent within that range still
            // makes BigInteger.Pow throw ArgumentOutOfRangeException.
            return op switch
            {
                // Standardní aritmetika pro BigInt
                MathConstants.Operators.Add => number2.HasValue ? MathOperations.Add(number1, number2.Value)
                    : throw new ArgumentNullException(nameof(number2), "Chybí druhý operand."),
                MathConstants.Operators.Sub => number2.HasValue ? MathOperations.Sub(number1, number2.Value)
                    : throw new ArgumentNullException(nameof(number2), "Chybí druhý operand."),
                MathConstants.Operators.Mul => number2.HasValue ? MathOperations.Mul(number1, number2.Value)
                    : throw new ArgumentNullException(nameof(number2), "Chybí druhý operand."),
                MathConstants.Operators.Div => number2.HasValue ? MathOperations.Div(number1, number2.Value)
                    : throw new ArgumentNullException(nameof(number2), "Chybí druhý operand."),
        
                // Specifické pro BigInt
                MathConstants.Operators.Pow => number2.HasValue
                    ? 
                    // Kontrola, aby se nedalo BigIntem umocnit na něco moc velkého
                    (number2.Value < int.MinValue || number2.Value > int.MaxValue
                        ? throw new ArgumentOutOfRangeException(nameof(number2), 
                            "Exponent musí být v rozsahu Int32 pro BigInteger.Pow.") 
                        : MathOperations.Pow(number1, (int)number2.Value))
                    :throw new ArgumentNullException(nameof(number2), "Chybí druhý operand."),
                    MathConstants.Operators.Eq => number1,
                MathConstants.Operators.Abs => MathOperations.Abs(number1),
                MathConstants.Operators.Fact => MathOperations.Factorial(number1),
                _ => throw new InvalidOperationException($"Operace {op} není pro BigInteger podporována.")
            };
        }
        /// <summary>
        /// Maps calculator button labels, not expression characters, to operators; the power and
        /// root labels differ from '^' and '√', and any unknown label gives Noop.
        /// </summary>
        public static MathConstants.Operators ParseOperatorInput(string input)
        {
            return input switch {
                "+" => MathConstants.Operators.Add,
                "-" => MathConstants.Operators.Sub,
                "*" => MathConstants.Operators.Mul,
                "/" => MathConstants.Operators.Div,
                "ⁿ√x" => MathConstants.Operators.YRoot,
                "xⁿ" => MathConstants.Operators.Pow,
                "x!" => MathConstants.Operators.Fact,
                "|x|" => MathConstants.Operators.Abs,
                "π" => MathConstants.Operators.Pi,
                "=" => MathConstants.Operators.Eq,
                _ => MathConstants.Operators.Noop
            };
        }
        
        /// <summary>
        /// Metoda na parsování textu na číslo
        /// </summary>
        /// <param name="isFirstNumber">Jestli je nejlevejší číslo v operaci</param>
        /// <param name="index">index směru, kterým se parsuje</param>
        /// <param name="expressionSpan">Span výrazu k parsování</param>
        /// <param name="parsedToken">Token, který se vrací k dalšímu zparsování</param>
        /// <exception cref="FormatException">Nevalidní nebo neparsovatelný string na číslo</exception>
        internal static double? parseStringToNumber(bool isFirstNumber, ref int index, ReadOnlySpan<char> expressionSpan, out string parsedToken)
        {
            // Opening bars are skipped and the token starts after them, so bars never enter the
            // token.
            while (index < expressionSpan.Length && expressionSpan[index] == '|') index++;
            
            // start lies after any skipped bars, so neither the token nor the error message
            // includes them.
            int start = index;
            // A single leading minus belongs to the number, so "3*-2" reads -2; in "3*--2" the
            // second minus ends the token at a lone "-", which throws below.
            if (index < expressionSpan.Length && expressionSpan[index] == '-') index++;
            // π joins the token only at the start or after a non-digit, so in "2π" the token stops
            // before π, which the caller then reads as a Pi operator, while "ππ" and "-π" stay
            // whole.
            while (index < expressionSpan.Length && 
                   (char.IsDigit(expressionSpan[index]) || expressionSpan[index] == '.' || 
                    (index > 0 && !char.IsDigit(expressionSpan[index - 1]) && 
                     expressionSpan[index] == (char)MathConstants.Operators.Pi) || 
                    (index == 0 && expressionSpan[index] == (char)MathConstants.Operators.Pi)))
                index++;
        
            ReadOnlySpan<char> current = expressionSpan.Slice(start, index - start);
            parsedToken = current.ToString();

            // Handling zpochybňujích vstupů
            if(current.IsEmpty || (
                   current.Length == 1 && current[0] == '-' || 
                   parsedToken.Split('.').Length > 2))
                throw new FormatException(
                    $"Neplatné {(isFirstNumber ? "první" : "druhé")} číslo: {parsedToken}");
            
            // A token that is not a plain number, such as "π" or "-ππ", returns null and its text
            // stays in parsedToken for the caller; the invariant culture makes '.' the only
            // decimal separator.
            return double.TryParse(current, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? number : null;
        }
    }
}
