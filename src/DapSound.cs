/*
 * Plays a grab sound only at the start of a burst of grabs: each Dap call resets a timer, and
 * Update ends the burst once more than one second passes without another call.
 */
using UnityEngine;

namespace DapMeUpFix
{
    public class DapSound : MonoBehaviour
    {
        private SFX_Instance sfx;
        private float sinceLastGrasp;
        private bool dapping;

        private void Awake()
        {
            sfx = ScriptableObject.CreateInstance<SFX_Instance>();
            // Cloned when the component is created, so clips loaded later are not picked up.
            sfx.clips = (AudioClip[])DapMeUpFixPlugin.Clips.Clone();
            sfx.settings = new SFX_Settings
            {
                volume = 0.5f,
                volume_Variation = 0.2f,
                pitch = 1f,
                pitch_Variation = 0.1f,
                spatialBlend = 1f,
                dopplerLevel = 1f,
                range = 150f,
                cooldown = 0.02f,
                maxInstances_NOT_IMPLEMENTED = 5
            };
        }

        private void Update()
        {
            if (dapping)
            {
                sinceLastGrasp += Time.deltaTime;
                // Example: grabs at 0.0 s and 0.8 s play one sound, and a grab at 2.0 s plays
                // again.
                if (sinceLastGrasp > 1f)
                {
                    dapping = false;
                }
            }
        }

        public void Dap(Character character)
        {
            if (!dapping)
            {
                sfx.Play(character.Center);
            }
            dapping = true;
            sinceLastGrasp = 0f;
        }
    }
}
