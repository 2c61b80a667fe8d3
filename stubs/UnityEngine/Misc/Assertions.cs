// Stand-in for the engine's UnityEngine.Assertions namespace (the game names it in a using but calls nothing in it).
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
