using System.Numerics;

namespace Mathlib;

public class MathOperations
{
    /// <summary>
    /// Rejects infinite and NaN operands, so the double operations only ever start from finite
    /// values.
    /// </summary>
    private static void Validate(double value)
    {
        if (double.IsInfinity(value)) throw new ArgumentException("Vstup nesmí být nekonečno");
        if (double.IsNaN(value)) throw new ArgumentException("Vstup nesmí být nečíslo");
    }
    /// <summary>
    /// Sčítá dvě double čísla
    /// </summary>
    public static double Add(double a, double b)
    {
        Validate(a);
        Validate(b);
        double result = a + b;
        // Finite operands can still overflow; double.MaxValue + double.MaxValue is infinity, which
        // is reported as an overflow instead of being returned.
        if (double.IsInfinity(result))
            throw new OverflowException($"Výsledek překročil limity double (od {double.MinValue} do {double.MaxValue})");
    
        return result;
    }
    /// <summary>
    /// Sčítá dvě BigInteger čísla
    /// </summary>
    public static BigInteger Add(BigInteger a, BigInteger b)
    {
        return BigInteger.Add(a, b);
    }
    /// <summary>
    /// Odčítá dvě double čísla
    /// </summary> 
    public static double Sub(double a, double b)
    {
        Validate(a);
        Validate(b);
        double result = a - b;
        if (double.IsInfinity(result))
            throw new OverflowException($"Výsledek překročil limity double (od {double.MinValue} do {double.MaxValue})");

        return result;
    }
    /// <summary>
    /// Odčítá dvě BigInteger čísla
    /// </summary>
    public static BigInteger Sub(BigInteger a, BigInteger b)
    { 
        return BigInteger.Subtract(a, b);
    }
    /// <summary>
    /// Mocní double dvěma mocněncema
    /// </summary>
    public static double Pow(double a, double b)
    {
        Validate(a);
        Validate(b);
        // This also returns 1 for 0^0, because it runs before the zero-base check.
        if (b == 0) return 1; // Jakékoli číslo na nultou je 1
        if (a == 0 && b < 0) throw new ArgumentException("Nelze umocnit nulu na záporný exponent");
        double result = Math.Pow(a, b);
        // Check pro chybu při mocnivch abzsolutně nemožných hodnotách
        if (double.IsInfinity(result))
            throw new OverflowException($"Výsledek překročil limity double (od {double.MinValue} do {double.MaxValue})");
        // Math.Pow gives NaN for a negative base with a fractional exponent, e.g. (-8)^0.5.
        if (double.IsNaN(result))
            throw new ArithmeticException("Výpočet vrátil NaN");
        return result;
    }
    /// <summary>
    /// Mocní BigInteger čísla
    /// </summary>
    public static BigInteger Pow(BigInteger a, int b)
    {
        // BigInteger.Pow throws ArgumentOutOfRangeException for a negative exponent.
        return BigInteger.Pow(a, b);
    }
    /// <summary>
    /// Násobí double dvěma čísla
    /// </summary>
    public static double Mul(double a, double b) 
    {
        Validate(a);
        Validate(b);
        double result = a * b;
        if (double.IsInfinity(result)) throw new OverflowException("Výsledek násobení překročil limity double.");
        return result;
    }
    /// <summary> 
    /// Násobí BigInteger
    /// </summary>
    public static BigInteger Mul(BigInteger a, BigInteger b)
    {
        return BigInteger.Multiply(a, b);
    }
    /// <summary>
    /// Dělení dvou doublů
    /// </summary>
    public static double Div(double a, double b)
    {
        Validate(a);
        Validate(b);
        // Checked before dividing because double division by zero returns infinity or NaN instead
        // of throwing.
        if (b == 0) throw new DivideByZeroException("Dělení nulou není v reálných číslech definováno.");
        double result = a / b;
        // A finite quotient can still overflow, e.g. double.MaxValue / 0.5.
        if (double.IsInfinity(result)) throw new OverflowException("Výsledek dělení překročil limity double.");
        return result;
    }
    /// <summary> 
    /// Dělení dvou BigInteger čísel
    /// </summary>
    public static BigInteger Div(BigInteger a, BigInteger b)
    {
        // Truncates toward zero, so 7/2 is 3 and -7/2 is -3. A zero divisor throws
        // DivideByZeroException.
        return BigInteger.Divide(a, b);
    }
    /// <summary>
    /// Odmocnina Y-tého řádu
    /// </summary>
    /// <param name="b">Odmocnitel</param>
    /// <param name="a">odmocněnec</param>
    public static double YRoot(double b, double a)
    {
        // The index comes first and the radicand second, so YRoot(3, 8) is 2.
        Validate(a);
        Validate(b);
        if (b == 0) throw new ArgumentException("Nelze počítat nultou odmocninu.");
        // Zde by to spadlo nebo to vratilo NaN
        if (a < 0 && b % 2 == 0) throw new ArgumentException($"Nelze počítat sudou odmocninu ({b}) ze záporného čísla ({a}) v reálných číslech.");
        
        if (b == 1) return a; 
        // Speciální odmocniny
        if (b == 2) return Math.Sqrt(a);
        if (b == 3) return Math.Cbrt(a);
        // Jakákoli liché odmocňování záporného čísla
        if (a < 0 && Math.Abs(b % 2) == 1) return Pow(Abs(a), 1 / b) * -1;
    
        // An odd whole index with a negative radicand returns earlier as -(|a|^(1/b)); for example
        // b = 5, a = -32 gives -2. Any other negative radicand goes to Pow, so b = 0.5, a = -4
        // gives 16 and b = 2.5 throws, as no real root exists. A zero radicand with a negative
        // index throws from Pow.
        return Pow(a, 1 / b);
    }
    /// <summary>
    /// Factorial BigInteger čísla
    /// </summary>
    /// <param name="n">BigInteger číslo</param>
    /// <returns>BigInteger</returns>
    public static BigInteger Factorial(BigInteger n)
    {
        // Recursion is limited to |n| <= 128, so the call depth stays at most 128; larger inputs
        // use the loop below.
        if (Abs(n) <= 128)
        {
            // Negative input returns the negated factorial of its magnitude, e.g. -4 gives -24.
            if (n < 0) return -Factorial(Abs(n));
            if (n == 0 || n == 1) return 1;
            return n * Factorial(n - 1);
        }
        else
        {
            // Integer überschreitet die Grenze der long Datentype, hier wird der Rekursionspfad entstehen
            //  Großer Rekursionspfad = Stack Overflow
            //
            //  Dies kann man für hohe Zahlen umgehen, wenn man den rekursiven Algorithmus durch einen Iterativen tauscht:
            int plusMinus = (n < 0) ? -1 : 1;
            // Starts at |n| and multiplies by every value from |n|-1 down to 2, e.g. 130 gives
            // 130·129·…·2.
            BigInteger intResult = Abs(n);
            for (BigInteger i = Abs(n) - 1; i > 1; i--) intResult *= i;
            return plusMinus * (intResult);
        }
    }
    /// <summary>
    /// Vrací absolutní hodnotu double
    /// </summary>
    public static double Abs(double a) 
    {
        // NaN and -0.0 come back unchanged, since neither compares below zero.
        return (a < 0) ? -a : a;
    }
    /// <summary>
    ///  Vrací absolutní hodnotu BigInteger
    /// </summary>
    public static BigInteger Abs(BigInteger a)
    {
        return BigInteger.Abs(a);
    }
}
