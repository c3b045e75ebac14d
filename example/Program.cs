/* Stands in for the safety runtime: maps inputs from standard input into Main's static fields and */
/* calls __Main() once every 10 ms cycle of PlcClock. */
using System;
using System.Linq;
using System.Reflection;

var main = new Main();
// Bool and ushort fields that are not constants, static or instance, are the values echoed after
// each run.
var fields = typeof(Main).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
  .Where(f => !f.IsLiteral && (f.FieldType == typeof(bool) || f.FieldType == typeof(ushort))).ToArray();
// shown keeps the last printed value of each field, so a run prints only the fields that changed
// since then.
var shown = fields.Select(f => f.GetValue(main)).ToArray();

while (Console.ReadLine() is string line)
{
  var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
  var setting = line.Trim().Split('=');
  // A line such as name=1 or name=0 sets a public static bool field; any other line must be run
  // followed by a whole number of ms.
  var input = setting.Length == 2 ? typeof(Main).GetField(setting[0], BindingFlags.Public | BindingFlags.Static) : null;

  if (words.Length == 0)
  {
    continue;
  }
  else if (input != null && !input.IsLiteral && input.FieldType == typeof(bool) && (setting[1] == "1" || setting[1] == "0"))
  {
    input.SetValue(null, setting[1] == "1");
  }
  else if (words.Length == 2 && words[0] == "run" && int.TryParse(words[1], out var ms) && ms >= 0)
  {
    // ms is rounded up to whole 10 ms cycles: run 25 makes three cycles and advances the clock 30
    // ms.
    for (int t = 0; t < ms; t += 10)
    {
      PlcClock.Milliseconds += 10;
      main.__Main();
    }
    for (int i = 0; i < fields.Length; i++)
    {
      var value = fields[i].GetValue(main)!;
      if (!value.Equals(shown[i]))
      {
        // A ushort prints as 16#XXXX hex, so 32776 prints as 16#8008.
        Console.WriteLine($"{fields[i].Name}={(value is ushort code ? $"16#{code:X4}" : value)}");
      }
      shown[i] = value;
    }
    Console.WriteLine($"-- {PlcClock.Milliseconds} ms");
  }
  else
  {
    Console.Error.WriteLine($"unknown: {line}");
  }
}
