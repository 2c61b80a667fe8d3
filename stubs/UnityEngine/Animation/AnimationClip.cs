// Stand-in for the engine's AnimationClip and legacy Animation: a clip is a name and a length (settable by the
// host, default 1 s); sampling does nothing, and Animation plays a clip for its length in game time.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }
        // Host-facing: a placeholder clip of the given length in seconds.
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }

        public float length { get; set; } = 1f;
        public void SampleAnimation(GameObject go, float time) { }
    }

    public sealed class Animation : Behaviour
    {
        float endTime = -1f;
        public AnimationClip clip { get; set; }
        public bool isPlaying { get { return endTime >= 0f && Time.time < endTime; } }
        public bool Play()
        {
            if (clip == null || !isActiveAndEnabled) return false;
            endTime = Time.time + clip.length;
            return true;
        }
        public void Stop() { endTime = -1f; }
        internal override void EngineDisable() { Stop(); }
    }
}
