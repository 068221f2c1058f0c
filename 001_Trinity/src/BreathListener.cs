/*
 * Plays one breath sound at a time from BreathSounds, chosen by index. A sound flagged as the
 * player's can cut off a non-player sound, but nothing interrupts the player's. Update clears the
 * playing flags once the current emitter stops.
 */
using UnityEngine;

public class BreathListener : MonoBehaviour 
{
    public AudioEmitter[] BreathSounds;

    int CurrentSoundPlaying;

    bool SoundPlaying = false;
    bool SoundPlayingIsPlayer = false;

    void Update()
    {
        if( SoundPlaying && !BreathSounds[CurrentSoundPlaying].GetIsPlaying() )
        {
            SoundPlaying = false;
            SoundPlayingIsPlayer = false;
        }
    }

    public void OnEnable()
    {
        Messenger<int, bool>.AddListener(gameObject, MsgKeys.PlayBreathSound, OnPlayBreath);
    }

    public void OnDisable()
    {
        Messenger<int, bool>.RemoveListener(gameObject, MsgKeys.PlayBreathSound, OnPlayBreath);
    }

    void OnPlayBreath( ref int SoundID, ref bool IsPlayer )
    {
        if (SoundPlaying && SoundPlayingIsPlayer)
        {
            return;
        }

        // A player request while another sound plays stops that sound and starts the new one.
        if (IsPlayer && SoundPlaying)
        {
            if (BreathSounds.Length > (SoundID + 1) )
            {
                BreathSounds[CurrentSoundPlaying].Stop();
                CurrentSoundPlaying = SoundID;
                SoundPlayingIsPlayer = IsPlayer;
                SoundPlaying = true;
                BreathSounds[SoundID].Play();
            }
            return;
        }

        // Any other request made during playback is dropped rather than queued.
        if (SoundPlaying)
        {
            return;
        }

        if (BreathSounds.Length >= (SoundID + 1))
        {
            CurrentSoundPlaying = SoundID;
            SoundPlayingIsPlayer = IsPlayer;
            SoundPlaying = true;
            BreathSounds[SoundID].Play();
        }
    }
}
