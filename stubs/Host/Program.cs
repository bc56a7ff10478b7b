// Stand-in for the phone's platform part: the program that starts the app (head url from the first
// argument or HEAD_URL) and runs the Screen on standard input: a number taps, "n text" types,
// "back" is the back button, "quit" or the end of input ends.
using Host;

string url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("HEAD_URL");
Screen screen = Screen.Start(url);
Console.WriteLine(screen.Text());
string line;
while (!screen.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine();
    Console.WriteLine(screen.Do(line));
}
screen.Quit();
