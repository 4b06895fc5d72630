/*
 * Stand-ins for the game's own types that the plugin uses. There is no audio device: SFX_Instance.Play
 * writes the clip it picked to stdout.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
    // Kept out of line so the JIT cannot inline it past a Harmony patch.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Grasp()
    {
    }
}

public class Character : MonoBehaviour
{
    public static Character localCharacter;
    public Vector3 Center;
}

public class SFX_Settings
{
    public float volume, volume_Variation, pitch, pitch_Variation, spatialBlend, dopplerLevel, range, cooldown;
    public int maxInstances_NOT_IMPLEMENTED;
}

public class SFX_Instance : ScriptableObject
{
    private static readonly Random random = new Random();

    public AudioClip[] clips;
    public SFX_Settings settings;

    public void Play(Vector3 position)
    {
        AudioClip clip = clips[random.Next(clips.Length)];
        Console.WriteLine($"[SFX] Played {clip.name} ({clip.length:0.00} s) at {position}");
    }
}
