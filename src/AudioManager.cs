/*
 * Plays and stops game sounds by mapping each GameSound value to an AudioSource set in the
 * Inspector. It plays the door-opening sound whenever RoundManager raises OnDoorOpen, and ticks
 * the clock about once per second while roundStarted is true.
 */
using UnityEngine;


public class AudioManager : Singleton<AudioManager> {

	[Header("Effects")]
	[SerializeField]
	private AudioSource ambiantSource = default;
	[SerializeField]
	private AudioSource footstepsSource = default;

	[SerializeField]
	private AudioSource clockTickSource = default;
	[SerializeField]
	private AudioSource clockRingSource = default;

	[SerializeField]
	private AudioSource godScareSource = default;
	[SerializeField]
	private AudioSource godDoorOpenSource = default;

	[SerializeField]
	private AudioSource pickupHoldableObjectSource = default;
	[SerializeField]
	private AudioSource dropHoldableObjectSource = default;

	public bool roundStarted = default;
	/// <summary>
	/// Seconds since the last tick. It keeps growing while no round runs, so the first tick can
	/// come on the first frame after roundStarted turns true.
	/// </summary>
	private float clockTimer = default;


	public override void Awake() {
		base.Awake();

		// Needs the RoundManager instance to exist when this Awake runs.
		Singleton<RoundManager>.Instance.OnDoorOpen.AddListener(() => Play(GameSound.GodDoorOpen));
	}

	private void Update() {
		// Play clock tick sound
		clockTimer += Time.deltaTime;
		if (clockTimer > 1f && roundStarted) {
			clockTimer = 0f;
			Play(GameSound.ClockTick);
		}
	}

	public void Play(GameSound sound) {
		AudioSource source = GetSource(sound);

		// A looping source that is already playing is left alone, so it does not restart; a
		// one-shot source restarts from its beginning.
		if (source.isPlaying && source.loop) {
			return;
		}

		source.Play();
	}

	public void Stop(GameSound sound) {
		GetSource(sound).Stop();
	}

	public AudioSource GetSource(GameSound sound) {
		switch (sound) {
			case GameSound.Ambiant:
				return ambiantSource;
			case GameSound.Footsteps:
				return footstepsSource;
			case GameSound.ClockTick:
				return clockTickSource;
			case GameSound.ClockRing:
				return clockRingSource;
			case GameSound.GodScare:
				return godScareSource;
			case GameSound.GodDoorOpen:
				return godDoorOpenSource;
			case GameSound.PickupHoldableObject:
				return pickupHoldableObjectSource;
			case GameSound.DropHoldableObject:
				return dropHoldableObjectSource;
		}

		// Reached only for a value that has no case above.
		throw new System.ArgumentOutOfRangeException(nameof(sound));
	}
}
