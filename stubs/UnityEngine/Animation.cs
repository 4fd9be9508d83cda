// Stand-in for Unity's animation data (clips, events, controllers, avatars); the engine stand-in, not Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public Object objectReferenceParameter { get; set; }

        internal AnimationEvent Copy() => (AnimationEvent)MemberwiseClone();
    }

    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

        /// <summary>Set by the host (Unity reads it from the clip's curves).</summary>
        public float length { get; set; } = 1f;
        public AnimationEvent[] events
        {
            get => m_events.Select(e => e.Copy()).ToArray();
            set { m_events.Clear(); foreach (AnimationEvent e in value) AddEvent(e); }
        }

        /// <summary>Stores a copy of the event as it stands now, kept in time order.</summary>
        public void AddEvent(AnimationEvent evt)
        {
            int i = m_events.FindLastIndex(e => e.time <= evt.time) + 1;
            m_events.Insert(i, evt.Copy());
        }
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
        public int nameHash => Animator.StringToHash(name);
    }

    /// <summary>
    /// A controller's state as the host builds it (stand-in only): entered when its trigger fires
    /// (or by Animator.Play), left after its length (unless it loops) or when its exit trigger fires.
    /// A state with a whileTrue Bool parameter plays while that parameter is true; a state with
    /// neither is its layer's default state. The clip's events fire while the state plays.
    /// </summary>
    public class AnimatorControllerState
    {
        public string name, tag, trigger, exitTrigger, whileTrue;
        public int layer;
        public float length = 1f;
        public bool loop;
        public AnimationClip clip;
    }

    /// <summary>Built by the host: parameters, clips and states of an animator controller.</summary>
    public class RuntimeAnimatorController : Object
    {
        public readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();
        public readonly List<AnimationClip> Clips = new List<AnimationClip>();
        public readonly List<AnimatorControllerState> States = new List<AnimatorControllerState>();

        public RuntimeAnimatorController(string name, params (string name, AnimatorControllerParameterType type)[] parameters)
        {
            this.name = name;
            foreach (var p in parameters) Parameters.Add(new AnimatorControllerParameter { name = p.name, type = p.type });
        }

        public AnimationClip[] animationClips => Clips.ToArray();
    }

    public class Avatar : Object
    {
        public Avatar(string name) { this.name = name; }
    }

    public struct AnimatorStateInfo
    {
        private readonly string m_name, m_tag;

        internal AnimatorStateInfo(AnimatorControllerState state)
        {
            m_name = state.name;
            m_tag = state.tag;
            length = state.length;
        }

        public float length { get; }
        public bool IsName(string name) => m_name != null && m_name == name;
        public bool IsTag(string tag) => m_tag != null && m_tag == tag;
    }
}
