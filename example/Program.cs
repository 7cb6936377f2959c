/*
 * Turns each command-line item into a nullable int and prints its Dalrazo.Linq2 minimum, maximum
 * and average, then the largest raw string.
 */
using System;
using Dalrazo.Linq2;

class Program {
    static void Main(string[] args) {
        if (args.Length == 0) {
            Console.WriteLine("usage: dotnet run --project example -- ITEM...  (integers are numbers, other items count as null)");
            return;
        }
        // Items that are not integers map to null, which the nullable Min, Max and Average skip.
        Func<string, int?> number = s => {
            int n;
            return int.TryParse(s, out n) ? n : (int?)null;
        };
        Console.WriteLine("Min: " + args.Min(number));
        Console.WriteLine("Max: " + args.Max(number));
        Console.WriteLine("Average: " + args.Average(number));
        Console.WriteLine("Largest as text: " + args.Max());
    }
}
