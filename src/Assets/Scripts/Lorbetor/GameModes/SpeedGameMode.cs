/*
 * A timed game mode whose score depends on elapsed seconds. The constructor subscribes to
 * live-mode changes and to the stop-timer command. Entering live mode starts a host routine that
 * advances the Ticker once a second. Leaving live mode stops it and resets to zero, while
 * Cmd_StopTimer freezes the count without resetting. The Ticker stores minutes and seconds, writes
 * them into a reused MM:SS character buffer and calls the Update callback after every change. It
 * also serves as the mode's custom data for display, ordering and serialization.
 */
using System;
using System.Collections;
using BeauCast;
using BeauData;
using TMPro;
using UnityEngine;

namespace Lorbetor.GameModes
{
	internal class SpeedGameMode : AbstractGameMode
	{
		SpeedModeConfig m_Config => m_Challenge.gameplaySettings.speedModeConfig;

		public static class Message
		{
			public static readonly BeauCast.MsgType Cmd_StopTimer = MsgType.Declare("SpeedGameMode.StopTimer").Immediate();
		}

		Ticker m_Ticker;
		BeauRoutine.Routine m_Timer;

		/// <summary>
		/// Ticker is a struct held in a field: Reset and Increment change this stored value, while
		/// this property hands out a boxed copy.
		/// </summary>
		public override ICustomGameModeData	customData => m_Ticker;


		public SpeedGameMode(MonoBehaviour host, ChallengeMetadata challenge, GameModeMetadata metadata)
		: base(host, challenge, metadata)
		{

			Messenger.Require(host).Register<bool>(Playspace.Message.LiveModeChanged,
				OnLiveModeChanged
			).Register(Message.Cmd_StopTimer, StopTimer);

			m_Ticker = new Ticker(0, Update);
			
		}

		private void StopTimer(BeauCast.Message obj)
		{
			m_Timer.Stop();
		}

		public void OnLiveModeChanged(bool inLive)
		{
			if (inLive)
			{
				// Replace stops any running timer before it starts the new one, so entering live
				// mode twice never counts double.
				m_Timer.Replace(m_Host, TimerRoutine());
			}
			else
			{
				// stop the timer
				m_Timer.Stop();
				m_Ticker.Reset();
			}
		}

		IEnumerator TimerRoutine()
		{
			while (true)
			{
				// The first increment comes one full second after the start, so the display stays
				// at 00:00 for that second.
				yield return new WaitForSeconds(1);
				m_Ticker.Increment();
			}
		}

		public override float GetNormalizedScore()
		{
			// The score is a sigmoid over total elapsed seconds; for example, 2 minutes 5 seconds
			// gives an input of 125.
			return GameplaySettings.Sigmoid(m_Config.sigma, m_Config.lambda, m_Ticker.TotalSeconds());
		}

		public override void RenderValue(TMP_Text textRenderer)
		{
			m_Ticker.RenderValue(textRenderer);
		}

		private struct Ticker : ICustomGameModeData, ISerializedObject
		{
			public int seconds { readonly get; private set; }
			public int minutes { readonly get; private set; }

			private Action Update;
			private char[] m_Text;

			public Ticker(int totalSeconds, Action Update)
			{
				// The total is split into minutes and seconds; for example, 125 becomes 2 minutes
				// and 5 seconds.
				seconds = totalSeconds % 60;
				minutes = totalSeconds / 60;
				this.Update = Update;
				m_Text = new[] { '0', '0', ':', '0', '0' };
			}

			public void Reset()
			{
				seconds = 0;
				minutes = 0;
				Update();
			}

			public void Increment()
			{
				seconds++;
				// Seconds roll over at 60: 1:59 advances to 2:00.
				if (seconds >= 60)
				{
					minutes++;
					seconds = 0;
				}

				Update();
			}

			private void UpdateText()
			{
				// Only the last two digits of minutes show; for example, 7 minutes 42 seconds
				// writes '0','7',':','4','2', and 125 minutes shows as 25.
				m_Text[0] = (char)((minutes % 100) / 10 + '0');
				m_Text[1] = (char)(minutes % 10 + '0');
				m_Text[3] = (char)((seconds % 100) / 10 + '0');
				m_Text[4] = (char)(seconds % 10 + '0');
			}

			public int TotalSeconds()
			{
				return seconds + 60 * minutes;
			}

			public void RenderValue(TMP_Text textRenderer)
			{
				UpdateText();
				textRenderer.SetCharArray(m_Text);
			}

			void ISerializedObject.Serialize(Serializer ioSerializer)
			{
				// Saved as one total-seconds value. On read, the ref value is split back into
				// minutes and seconds and the buffer is rebuilt.
				int totalSeconds = TotalSeconds();
				ioSerializer.Serialize("seconds", ref totalSeconds);
				seconds = totalSeconds % 60;
				minutes = totalSeconds / 60;
				m_Text = new[] { '0', '0', ':', '0', '0' };
			}

			ushort ISerializedVersion.Version => 0;

			int ICustomGameModeData.Order()
			{
				// Rows are ordered by elapsed seconds.
				return TotalSeconds();
			}

			string ICustomGameModeData.DisplayText()
			{
				UpdateText();
				// new string copies the buffer, so later ticks do not change text already
				// returned.
				return new string(m_Text);
			}
		}
	}
}
