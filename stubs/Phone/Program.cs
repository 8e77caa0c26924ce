// Stands in for the phone: starts FenneLin.App, writes each screen to standard output and takes
// one command a line on standard input (see the README), until 'quit' or the end of input.
// Application.Properties are kept in the file FENNELIN_PROPERTIES names, by default in the user's
// application-data folder.
var propertiesPath = Environment.GetEnvironmentVariable("FENNELIN_PROPERTIES")
    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenneLin", "properties.json");
using var handset = new Phone.Handset(propertiesPath);
Console.Write(handset.Start());
for (var line = Console.ReadLine(); line != null && line.Trim() != "quit"; line = Console.ReadLine())
    Console.Write(handset.Do(line));
