/*
 * Plays a character's spoken chatter through MasterAudio sound groups named voice + "Chirp",
 * "Positive", "Normal", "Exclaim" or "Welcome". The static helpers reuse or add a CharacterVoice
 * on the object and start a coroutine. That coroutine plays clips back to back until a duration
 * has passed or a typewriter effect stops, with an optional chirp at the start and at the end.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class CharacterVoice : MonoBehaviour
	{
		public string voice = "";

		public float clipOverlap;

		/// <summary>
		/// The two speaking coroutines share this start time, so a new call during a running
		/// duration loop resets that loop's timer.
		/// </summary>
		private float _timeStartedSpeaking;

		public static CharacterVoice SpeakWhileTyping(GameObject gameObject, TypewriterEffect typewriterEffect, string voice, bool positive, float clipOverlap = 0f)
		{
			CharacterVoice characterVoice = gameObject.GetComponent<CharacterVoice>();
			// Voice and overlap are set only on a newly added component; an existing one keeps its
			// old values and ignores these arguments.
			if (characterVoice == null)
			{
				characterVoice = gameObject.AddComponent<CharacterVoice>();
				characterVoice.voice = voice;
				characterVoice.clipOverlap = clipOverlap;
			}
			characterVoice.SpeakWhileTyping(typewriterEffect, positive);
			return characterVoice;
		}

		public static CharacterVoice SpeakForDuration(GameObject gameObject, float duration, string voice, bool positive, float clipOverlap = 0f)
		{
			CharacterVoice characterVoice = gameObject.GetComponent<CharacterVoice>();
			if (characterVoice == null)
			{
				characterVoice = gameObject.AddComponent<CharacterVoice>();
				characterVoice.voice = voice;
				characterVoice.clipOverlap = clipOverlap;
			}
			characterVoice.SpeakForDuration(duration, positive);
			return characterVoice;
		}

		public static void Exclaim(string voice)
		{
			MasterAudio.PlaySoundAndForget(voice + "Exclaim");
		}

		public static void SayWelcome(string voice, float delayTime = 0f)
		{
			string variationName = voice + "Welcome";
			float volumePercentage = 1f;
			float delayTimeSecBeforePlaying = delayTime;
			MasterAudio.PlaySoundAndForget(variationName, volumePercentage, null, delayTimeSecBeforePlaying);
		}

		public void SpeakWhileTyping(TypewriterEffect typewriterEffect, bool positive)
		{
			StartCoroutine(SpeakWhileTypingInternal(typewriterEffect, positive));
		}

		public void SpeakForDuration(float duration, bool positive)
		{
			StartCoroutine(SpeakForDurationInternal(duration, positive));
		}

		private IEnumerator SpeakForDurationInternal(float duration, bool positive)
		{
			_timeStartedSpeaking = Time.time;
			// Chirps are optional, and a missing chirp group is skipped without a log message.
			if (MasterAudio.GrabGroup(voice + "Chirp", logIfMissing: false))
			{
				MasterAudio.PlaySoundAndForget(voice + "Chirp");
			}
			string soundGroup = voice + (positive ? "Positive" : "Normal");
			// The duration is checked only between clips, so the last clip can run past it. With a
			// duration of 1 s and 0.8 s clips, two clips play and speech ends at about 1.6 s.
			while (Time.time - _timeStartedSpeaking < duration)
			{
				PlaySoundResult pSR = MasterAudio.PlaySound(soundGroup);
				MasterAudioGroup group = MasterAudio.GrabGroup(soundGroup, logIfMissing: true);
				if (group == null)
				{
					break;
				}
				// The wait is the playing variation's clip length minus clipOverlap. A 0.5 s clip
				// with an overlap of 0.1 starts the next clip after 0.4 s.
				float length = group.groupVariations.Find((SoundGroupVariation obj) => obj.name == pSR.ActingVariation.name).VarAudio.clip.length;
				yield return new WaitForSeconds(length - clipOverlap);
				// Only the first clip uses the Positive group.
				soundGroup = voice + "Normal";
			}
			if (MasterAudio.GrabGroup(voice + "Chirp", logIfMissing: false))
			{
				MasterAudio.PlaySoundAndForget(voice + "Chirp");
			}
		}

		private IEnumerator SpeakWhileTypingInternal(TypewriterEffect typewriterEffect, bool positive)
		{
			_timeStartedSpeaking = Time.time;
			if (MasterAudio.GrabGroup(voice + "Chirp", logIfMissing: false))
			{
				MasterAudio.PlaySoundAndForget(voice + "Chirp");
				// A random pause of 0.2 to 0.5 s separates the opening chirp from the speech.
				yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
			}
			string soundGroup = voice + (positive ? "Positive" : "Normal");
			// Speech plays only if its group exists, but the closing chirp is still attempted.
			if (MasterAudio.GrabGroup(soundGroup, logIfMissing: false))
			{
				while (typewriterEffect.isActive)
				{
					PlaySoundResult pSR = MasterAudio.PlaySound(soundGroup);
					MasterAudioGroup group = MasterAudio.GrabGroup(soundGroup, logIfMissing: true);
					if (group != null && group.groupVariations != null)
					{
						SoundGroupVariation soundGroupVariation = group.groupVariations.Find((SoundGroupVariation obj) => obj.name == pSR.ActingVariation.name);
						// If no variation matches the one that played, the loop ends and the
						// closing chirp follows.
						if (!soundGroupVariation)
						{
							break;
						}
						float length = soundGroupVariation.VarAudio.clip.length;
						yield return new WaitForSeconds(length - clipOverlap);
					}
					else
					{
						break;
					}
					soundGroup = voice + "Normal";
				}
			}
			if (MasterAudio.GrabGroup(voice + "Chirp", logIfMissing: false))
			{
				MasterAudio.PlaySoundAndForget(voice + "Chirp");
			}
		}
	}
}
