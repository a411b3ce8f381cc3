// The start: does the engine's part for the battle scene (filled by the start issue).
public static class Program
{
    public static void Main()
    {
    }
}
