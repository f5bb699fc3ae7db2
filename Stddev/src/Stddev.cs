/*
 * Reads whitespace-separated numbers from standard input until end of input, then prints their
 * sample standard deviation. Any token that fails to parse stops the program with an error message
 * and prints no result. Calculate does all its arithmetic through MathOperations: it sums the
 * values to get the mean, then sums the squared differences from that mean and divides by count
 * minus one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Mathlib;

namespace Stddev
{
    class Program
    {
        static void Main()
        {
            List<double> numbers = new List<double>();

            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces or tabs and blank lines produce no tokens, so values may be
                // spread over any number of lines.
                string[] parts = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string part in parts)
                {
                    double value;

                    // The invariant culture makes '.' the decimal separator whatever the locale,
                    // and Float also accepts exponents such as 1e3.
                    if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                    {
                        numbers.Add(value);
                    }
                    else
                    {
                        Console.Error.WriteLine("Neplatny vstup");
                        return;
                    }
                }
            }

            try
            {
                Console.WriteLine(Stddev.Calculate(numbers.ToArray()));
            }
            catch (InvalidOperationException ex)
            {
                // Fewer than two numbers print the message like a bad token does.
                Console.Error.WriteLine(ex.Message);
            }
        }
    }

    public class Stddev
    {
        public static double Calculate(double[] numbers)
        {
            int count = numbers.Length;

            // Two values are the minimum because the variance divides by count minus one, which
            // would be zero for a single value.
            if (count < 2)
            {
                throw new InvalidOperationException("Pro vypocet jsou potreba nejmene 2 cisla");
            }

            double suma = 0;
            for (int i = 0; i < count; i++)
            {
                suma = MathOperations.Add(suma, numbers[i]);
            }
            double mean = MathOperations.Div(suma, count);

            double sumSquaredDiff = 0;
            for (int i = 0; i < count; i++)
            {
                double diff = MathOperations.Sub(numbers[i], mean);
                double square = MathOperations.Pow(diff, 2);
                sumSquaredDiff = MathOperations.Add(sumSquaredDiff, square);
            }

            // Example: for 2,4,4,4,5,5,7,9 the mean is 5, the squared differences sum to 32, and
            // the variance is 32/7, about 4.571.
            double variance = MathOperations.Div(sumSquaredDiff, MathOperations.Sub((double)count, 1));

            double stdDev = MathOperations.YRoot(2, variance);

            return stdDev;
        }
    }
}
