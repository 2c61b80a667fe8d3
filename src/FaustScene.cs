/*
 * Declares a SceneBehaviorManager subclass that adds no members of its own.
 */
using Edelweiss.Coroutine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FaustScene : SceneBehaviorManager
{
}
