/*
 * Defines the operator set, where each operator's value is its own character, a priority enum, the
 * π constant and the operator characters the expression parser accepts as operators.
 */
namespace Mathlib
{
    public class MathConstants
    {
        public enum Operators
        {
            Noop = 0,
            /// <summary>
            /// Because each value is the operator's character code, a character read from input
            /// casts straight to the enum and back.
            /// </summary>
            Add = '+',
            Sub = '-',
            Mul = '*',
            Div = '/',
            Pow = '^',
            YRoot = '√',
            Abs = '|',
            Fact = '!',
            Pi = 'π',
            Eq = '='
        }
        /// <summary>
        /// Priorita operátorů. Výpočet pak probíhá od operátoru s nejmenší prioritou
        /// </summary>
        public enum OpPriority
        {
            Pi,
            Fact, 
            /// <summary>
            /// Setting Abs equal to Fact gives both priority 1; YRoot shares 2 with Pow, Mul shares
            /// 3 with Div, and Add shares 4 with Sub.
            /// </summary>
            Abs = Fact,
            Pow, 
            YRoot = Pow,
            Div,
            Mul = Div,
            Sub,
            Add = Sub
        }
        /// <summary>
        /// Matematické konstanty
        /// </summary>
        public const double PI = Math.PI;
        /// <summary>
        /// Podporované operátory
        /// </summary>
        public static char[] SupportedOperators { get; private set; } = new[]
        {
            (char)Operators.Add,
            (char)Operators.Sub,
            (char)Operators.Mul,
            (char)Operators.Div,
            (char)Operators.Pow,
            (char)Operators.YRoot,
            (char)Operators.Abs, 
            (char)Operators.Fact
        };
    }
}
