// Stand-in for the engine's Animator, RuntimeAnimatorController and AnimatorClipInfo: state only. Parameters and
// triggers are kept (a trigger stays set until ResetTrigger, so the host can read it); nothing animates.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        AnimationClip[] clips = new AnimationClip[0];
        // Host-facing: a placeholder controller with the given clips (the first is the default state's).
        public RuntimeAnimatorController(params AnimationClip[] clips) { this.clips = clips ?? new AnimationClip[0]; }
        RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get { return (AnimationClip[])clips.Clone(); } }
    }

    public struct AnimatorClipInfo
    {
        AnimationClip clipRef;
        float clipWeight;
        internal AnimatorClipInfo(AnimationClip clip, float weight) { clipRef = clip; clipWeight = weight; }
        public AnimationClip clip { get { return clipRef; } }
        public float weight { get { return clipWeight; } }
    }

    public sealed class Animator : Behaviour
    {
        ValueTable parameters = new ValueTable();
        List<string> triggers = new List<string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // Host-facing: the state last asked for with Play (the host may set it to follow the controller's
        // transitions), and the normalized time Play gave.
        public string currentState { get; set; } = "";
        public float currentNormalizedTime { get; set; }
        // Host-facing: whether a trigger is set (SetTrigger) and not yet reset.
        public bool IsTriggerSet(string name) { return triggers.Contains(name); }

        public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        public void SetBool(string name, bool value) { parameters.Set(name, value); }
        public bool GetBool(string name) { return parameters.Get(name, false); }
        public void SetFloat(string name, float value) { parameters.Set(name, value); }
        public float GetFloat(string name) { return parameters.Get(name, 0f); }
        public void SetInteger(string name, int value) { parameters.Set(name, value); }
        public int GetInteger(string name) { return parameters.Get(name, 0); }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName ?? "";
            currentNormalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        // The clip of the current state: the controller's clip named as the state, else its first (default) clip;
        // none without a controller or clips.
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip[] clips = runtimeAnimatorController == null ? new AnimationClip[0] : runtimeAnimatorController.animationClips;
            if (clips.Length == 0) return new AnimatorClipInfo[0];
            AnimationClip current = clips[0];
            foreach (AnimationClip c in clips) if (c != null && c.name == currentState) { current = c; break; }
            return new[] { new AnimatorClipInfo(current, 1f) };
        }
    }
}
