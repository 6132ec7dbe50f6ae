// Stand-in for the Mecanim Control animation package as this game changed it (it works on the game's AnimationData, AnimationSlot,
// Stance, WeaponType and AttackType, so it must compile with src/, not in stubs/). No animation is sampled: it keeps the animator,
// the animation lists and the current clip, advances the clip position with Time.deltaTime * speed / clip length, calls the
// clip's events on the animator's object as the position passes them, and raises OnAnimationBegin / OnAnimationLoop /
// OnAnimationEnd as the position crosses the clip's end.
using System.Collections.Generic;
using UnityEngine;

public class MecanimControl : MonoBehaviour
{
    public delegate void AnimEvent(AnimationData animationData);

    public event AnimEvent OnAnimationBegin;
    public event AnimEvent OnAnimationEnd;
    public event AnimEvent OnAnimationLoop;

    public RuntimeAnimatorController baseController;
    public Animator animator;
    public List<AnimationData> animations = new List<AnimationData>();

    private List<AnimationData> replacements = new List<AnimationData>();
    private readonly Dictionary<int, AnimationData> generated = new Dictionary<int, AnimationData>();
    private AnimationData current;
    private float position;
    private bool ended;

    public void SetAnimator(Animator newAnimator) { animator = newAnimator; }

    public Animator GetAnimator() { return animator; }

    public void SetAnimationReplacements(List<AnimationData> newReplacements)
    {
        replacements = newReplacements ?? new List<AnimationData>();
    }

    // Replacements first, then the explicit list, then one AnimationData per state of the animator, named by the state name cache.
    public AnimationData GetAnimationData(AnimationSlot slot, Stance stance, WeaponType weaponType, AttackType attackSlot)
    {
        AnimationData key = new AnimationData { slot = slot, stance = stance, weaponType = weaponType, attackSlot = attackSlot };
        for (int i = 0; i < replacements.Count; i++) if (replacements[i] != null && replacements[i].Equals(key)) return replacements[i];
        if (animations != null) for (int i = 0; i < animations.Count; i++) if (animations[i] != null && animations[i].Equals(key)) return animations[i];
        int id = AnimationData.GetStateID(stance, slot, weaponType, attackSlot);
        AnimationData data;
        if (!generated.TryGetValue(id, out data))
        {
            string stateName = AnimationData.GetCachedStateName(stance, slot, weaponType, attackSlot);
            if (stateName == null) return null;
            data = key;
            data.clipName = stateName;
            data.clip = FindClip(stateName);
            generated[id] = data;
        }
        return data;
    }

    // Speed that makes the clip last the given duration.
    public float CalculateAnimationSpeed(float duration, AnimationSlot slot, Stance stance, WeaponType weaponType, AttackType attackSlot)
    {
        AnimationData data = GetAnimationData(slot, stance, weaponType, attackSlot);
        if (data == null || data.clip == null || duration <= 0f) return 1f;
        return data.clip.length / duration;
    }

    public void SetSpeed(AnimationData data, float speed)
    {
        if (data != null) data.currentSpeed = speed;
    }

    public float GetSpeed() { return current == null ? 1f : current.currentSpeed; }

    public void Play(AnimationData data, float normalizedTime) { Play(data, 0f, normalizedTime); }

    public void Play(AnimationData data, float blendingTime, float normalizedTime)
    {
        if (data == null) return;
        if (current != null && !ended && OnAnimationEnd != null && current != data) OnAnimationEnd(current);
        current = data;
        current.blend = 0f;
        current.timesPlayed++;
        position = Mathf.Max(0f, normalizedTime);
        ended = false;
        if (OnAnimationBegin != null) OnAnimationBegin(current);
    }

    public void Blend(AnimationData data, float blend, bool fade, float startTime)
    {
        Play(data, fade ? -1f : 0f, startTime);
        if (current != null) current.blend = blend;
    }

    public AnimationData GetCurrentAnimationData() { return current; }

    public float GetCurrentClipPosition() { return position; }

    private void Update()
    {
        if (current == null || ended) return;
        float length = current.clip != null && current.clip.length > 0f ? current.clip.length : 1f;
        float before = position;
        position += Time.deltaTime * current.currentSpeed / length;
        // As the animator does, the clip's events that the position passed call their function on the animator's object.
        if (current.clip != null && animator != null)
        {
            AnimationData playing = current;
            foreach (AnimationEvent e in current.clip.events)
                if (e.time / length > before && e.time / length <= position && current == playing)
                    animator.gameObject.SendMessage(e.functionName, e.stringParameter, SendMessageOptions.DontRequireReceiver);
        }
        if (current == null || ended || position < 1f) return;
        if (current.wrapMode == WrapMode.Loop || current.wrapMode == WrapMode.PingPong)
        {
            position -= Mathf.Floor(position);
            if (OnAnimationLoop != null) OnAnimationLoop(current);
        }
        else
        {
            position = 1f;
            ended = true;
            if (OnAnimationEnd != null) OnAnimationEnd(current);
        }
    }

    private AnimationClip FindClip(string stateName)
    {
        RuntimeAnimatorController controller = animator != null && animator.runtimeAnimatorController != null ? animator.runtimeAnimatorController : baseController;
        if (controller == null || controller.animationClips == null) return null;
        foreach (AnimationClip clip in controller.animationClips) if (clip != null && clip.name == stateName) return clip;
        return null;
    }
}
