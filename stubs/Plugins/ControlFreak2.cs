// Stand-in for ControlFreak2 (touch controls): the game only imports the namespace, so it holds nothing usable.
namespace ControlFreak2
{
    internal static class CF2Input
    {
    }
}
