// Stand-in for the program that the updater keeps up to date: it only says that it has started.
class Program
{
    static void Main()
    {
        System.Console.WriteLine("program started");
    }
}
