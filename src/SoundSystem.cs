using UnityEngine;

/// <summary>
/// Plays effects only with sound on and music only with music on. A null source plays nothing.
/// </summary>
public static class SoundSystem
{
	public static void PlaySoundEffect(AudioSource source)
	{
		if (source != null && Player.IsSoundEnabled())
		{
			source.Play();
		}
	}

	public static void PlaySoundEffect(AudioSource source, float delay)
	{
		if (source != null && Player.IsSoundEnabled())
		{
			source.PlayDelayed(delay);
		}
	}

	public static void PlayMusic(AudioSource source)
	{
		if (source != null && Player.IsMusicEnabled())
		{
			source.Play();
		}
	}
}
