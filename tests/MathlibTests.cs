/*
 * Pins down the behaviour of the Mathlib double operations, the BigInteger Calculate path and the
 * expression parser. Double operations reject infinite or NaN operands with ArgumentException,
 * whose message wording is checked. A finite result that would become infinite raises
 * OverflowException, and a zero divisor raises DivideByZeroException. ParseExpression takes its
 * text by ref and may rewrite it, and the tests inspect the Operator and FactorialNumber of the
 * operations it returns.
 */
using System.Numerics;
using Mathlib;
using Xunit;

namespace Tests;

public class MathlibTests
{
    [Fact]
    public void DoubleOperationsRejectInvalidOperandsAndResults()
    {
        Assert.Contains("nekonečno", Assert.Throws<ArgumentException>(() => MathOperations.Add(double.PositiveInfinity, 1)).Message);
        Assert.Contains("nečíslo", Assert.Throws<ArgumentException>(() => MathOperations.Mul(double.NaN, 1)).Message);
        Assert.Throws<OverflowException>(() => MathOperations.Sub(-double.MaxValue, double.MaxValue));
        // MaxValue / 0.5 equals 2 * MaxValue, which is beyond the double range, so the result
        // rather than an operand triggers the overflow.
        Assert.Throws<OverflowException>(() => MathOperations.Div(double.MaxValue, 0.5));
        Assert.Throws<DivideByZeroException>(() => MathOperations.Div(1.0, 0));
        Assert.Throws<ArgumentException>(() => MathOperations.YRoot(2, -4));
        Assert.Throws<ArgumentException>(() => MathOperations.Pow(0.0, -1));
        // -8 to the power 0.5 is a square root of a negative number, which has no real result.
        Assert.Throws<ArithmeticException>(() => MathOperations.Pow(-8, 0.5));
        Assert.Throws<ArithmeticException>(() => MathOperations.YRoot(2.5, -32));
    }

    [Fact]
    public void RootsTakeTheIndexFirstAndKeepTheSignOfOddRoots()
    {
        Assert.Equal(2, MathOperations.YRoot(3, 8));
        // An odd index keeps the sign: the fifth root of -32 is -2. The precision argument allows
        // for floating-point error in the power computation.
        Assert.Equal(-2, MathOperations.YRoot(5, -32), 12);
        Assert.Equal(2, MathOperations.YRoot(4, 16), 12);
        // An index of 0.5 means raising to the power 2, so (-4)^2 = 16.
        Assert.Equal(16, MathOperations.YRoot(0.5, -4), 12);
    }

    [Fact]
    public void FactorialNegatesNegativeInputAndLoopsAbove128()
    {
        // -4 gives -(4!) = -24, so the sign is applied to the factorial of the magnitude.
        Assert.Equal(new BigInteger(-24), MathOperations.Factorial(-4));
        // Checking 130! against 128! * 129 * 130 shows the value keeps growing correctly past 128.
        Assert.Equal(MathOperations.Factorial(128) * 129 * 130, MathOperations.Factorial(130));
        Assert.Equal(-MathOperations.Factorial(130), MathOperations.Factorial(-130));
    }

    [Fact]
    public void BigIntegerCalculationStaysExact()
    {
        var big = BigInteger.Pow(10, 30);
        Assert.Equal(big + 1, MathUtilities.Calculate(big, 1, MathConstants.Operators.Add));
        // -7 / 2 gives -3, so the division truncates toward zero instead of flooring to -4.
        Assert.Equal(new BigInteger(-3), MathUtilities.Calculate(-7, 2, MathConstants.Operators.Div));
        Assert.Equal(BigInteger.Pow(2, 100), MathUtilities.Calculate(2, 100, MathConstants.Operators.Pow));
        Assert.Throws<ArgumentOutOfRangeException>(() => MathUtilities.Calculate(2, (BigInteger)int.MaxValue + 1, MathConstants.Operators.Pow));
        // A null second operand is refused for Sub, and YRoot is refused with
        // InvalidOperationException on the BigInteger path.
        Assert.Throws<ArgumentNullException>(() => MathUtilities.Calculate(2, null, MathConstants.Operators.Sub));
        Assert.Throws<InvalidOperationException>(() => MathUtilities.Calculate(2, 3, MathConstants.Operators.YRoot));
    }

    [Fact]
    public void ParserCompletesBarsAndRejectsMalformedExpressions()
    {
        var expression = "2 + |3";
        var operations = MathUtilities.ParseExpression(ref expression);
        // The parser closes an unclosed absolute-value bar in the caller's string and records it
        // as an Abs operation.
        Assert.Equal("2 + |3|", expression);
        Assert.Equal(new[] { MathConstants.Operators.Add, MathConstants.Operators.Abs }, operations.Select(o => o.Operator));

        var doubled = "|5||";
        // The three error kinds are distinct: an extra bar after a closed pair is a
        // FormatException, a trailing operator is an InvalidOperationException, and a blank string
        // is an ArgumentException.
        Assert.Throws<FormatException>(() => MathUtilities.ParseExpression(ref doubled));
        var trailing = "2 +";
        Assert.Throws<InvalidOperationException>(() => MathUtilities.ParseExpression(ref trailing));
        var empty = " ";
        Assert.Throws<ArgumentException>(() => MathUtilities.ParseExpression(ref empty));
    }

    [Fact]
    public void ParserChainsFactorials()
    {
        var expression = "5!!";
        var operations = MathUtilities.ParseExpression(ref expression);
        // In "5!!" only the first factorial carries the literal 5, and the chained second one has
        // no number of its own.
        Assert.Equal(new BigInteger?[] { 5, null }, operations.Select(o => o.FactorialNumber));
        Assert.All(operations, o => Assert.Equal(MathConstants.Operators.Fact, o.Operator));
    }
}
