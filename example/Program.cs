/*
 * Loads a JSON settings file, named by the first argument, into one NewMath, then passes each line
 * of standard input to NewFiguresStart and prints three of its result fields.
 */
using System;
using System.IO;
using System.Net.Json;
namespace LorraLor.Example
{
    // Reads lines "a b c d temp inch subType" from standard input and prints the touch position.
    public class Program
    {
        public static void Main(string[] args)
        {
            NewMath math = new NewMath();
            // SetSetting runs once before the loop, and every later line reuses the same
            // configured instance.
            math.SetSetting(new JsonTextParser().Parse(File.ReadAllText(args[0])));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries lets several spaces separate fields; a line with fewer than
                // seven fields throws IndexOutOfRangeException, and a field that is not a number
                // throws FormatException.
                string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                math.NewFiguresStart(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), double.Parse(p[4]), int.Parse(p[5]), int.Parse(p[6]));
                Console.WriteLine("pixel ({0:F1}, {1:F1})  mm ({2:F1}, {3:F1})  offset px ({4:F1}, {5:F1})",
                    math.convert_point.x, math.convert_point.y, math._temp_hit_3.x, math._temp_hit_3.y,
                    math.convert_offset.x, math.convert_offset.y);
            }
        }
    }
}
