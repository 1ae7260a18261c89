// Stand-in for Unity's animation and particles (Animator, RuntimeAnimatorController, AnimatorStateInfo,
// StateMachineBehaviour, ParticleSystem, ParticleSystemRenderer): plain; the Animator keeps its parameters
// nothing moves.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public bool GetBool(string name) { object v; return m_Params.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public int GetInteger(string name) { object v; return m_Params.TryGetValue(name, out v) && v is int ? (int)v : 0; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        /// <summary>
        /// Stays true once set, as no transition consumes it; Unity resets a trigger when a
        /// transition uses it.
        /// </summary>
        public void SetTrigger(string name) { m_Params[name] = true; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        /// <summary>
        /// Changes no state here, while Unity starts the named state.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class ParticleSystem : Component
    {
        [System.Obsolete("startSize property is deprecated. Use main.startSize instead.")]
        public float startSize { get; set; } = 1f;
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
    }
}
