/*
 * Shows a gate's multiplier and plays its win when a ball lands. Balls heading here are kept in
 * two lists, normal and free, each sorted by ETA so that its first entry arrives next.
 * RedrawNextKF previews that ball's TargetKF for the current game mode, or TrueKF when none is
 * coming. ChangeKF then tweens the displayed value.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;

namespace SolreTec.Plinko
{
	public class PlinkoGate : Binder
	{
		public List<PlinkoBall> IncomingBalls;
		public List<PlinkoBall> IncomingFreeBalls;

		public ulong DisplayKF;
		public ulong TrueKF;

		[Space(5)]
		[HideInInspector]
		public bool BonusGate;

		public Nail RelatedNail;

		public int GateType;

		public Animator Anima;

		[Space(5)]
		public Image GateImage;
		public Image WinLabel;
		public TextMeshProUGUI WinText;

		[Space(5)]
		public Image WinEffect1;
		public Image WinEffect2;
		public ParticleSystem WinParticles;
		public ParticleSystem CoinsPS;

		protected override void BindOnStart()
		{
			AutoBind("RedrawGates", Redraw);

			IncomingBalls = new List<PlinkoBall>();
			IncomingFreeBalls = new List<PlinkoBall>();
		}

		public void NewIncoming(PlinkoBall ball)
		{
			if (ball.DropData.FreeBall)
			{
				IncomingFreeBalls.Add(ball);
			}
			else
			{
				IncomingBalls.Add(ball);
			}

			// The lists are re-sorted only here and in SendWin, using each ball's ETA at that
			// moment.
			SortByArriveTime();
		}

		/// <summary>
		/// Stops any running multiplier tween, shows the landed ball's multiplier and removes the
		/// ball from both lists. A free ball also sets TrueKF to its FreeBallNextKF.
		/// </summary>
		public void SendWin(PlinkoBall ball)
		{
			Path?.StopPath();
			WinText.text = string.Format("{0:F2}x", ball.DropData.TargetKF * 0.01);
			Anima.SetTrigger("Win");

			IncomingBalls.Remove(ball);
			IncomingFreeBalls.Remove(ball);

			if (ball.DropData.FreeBall)
			{
				TrueKF = ball.DropData.FreeBallNextKF;
			}

			SortByArriveTime();
		}

		public void SortByArriveTime()
		{
			IncomingBalls.Sort(delegate (PlinkoBall a, PlinkoBall b)
			{
				return a.ETA.CompareTo(b.ETA);
			});

			IncomingFreeBalls.Sort(delegate (PlinkoBall a, PlinkoBall b)
			{
				return a.ETA.CompareTo(b.ETA);
			});
		}

		public void Redraw()
		{
			GatesData.Data data = Model.Get<GatesData.Data[]>("GatesDataArray")[GateType];

			Anima.SetBool("Bonus", BonusGate);
			GateImage.sprite = data.GateSprite;
			WinLabel.sprite = data.LabelSprite;
			WinText.fontMaterial = data.LabelMaterial;
			WinEffect1.sprite = data.WinEffect1;
			WinEffect2.sprite = data.WinEffect2;

			RedrawNextKF();
		}

		public void PlayPS()
		{
			WinParticles.Play();

			if (CoinsPS != null && !BonusGate)
			{
				CoinsPS.transform.position = transform.position;
				CoinsPS.Play();
			}
		}

		public void RedrawNextKF()
		{
			if (Model.GetBool("IsFreeGameMode"))
			{
				if (IncomingFreeBalls.Count == 0)
				{
					ChangeKF(TrueKF);
				}
				else
				{
					ChangeKF(IncomingFreeBalls[0].DropData.TargetKF);
				}
			}
			else
			{
				if (IncomingBalls.Count == 0)
				{
					ChangeKF(TrueKF);
				}
				else
				{
					ChangeKF(IncomingBalls[0].DropData.TargetKF);
				}
			}
		}

		ulong oldVal;

		/// <summary>
		/// Tweens DisplayKF from its current value to newVal over 0.3 s, replacing any running
		/// tween; an equal value only refreshes the text.
		/// </summary>
		public void ChangeKF(ulong newVal)
		{
			if (newVal == DisplayKF)
			{
				WinText.text = string.Format("{0:F2}x", DisplayKF * 0.01);
				return;
			}

			Path?.StopPath();

			oldVal = DisplayKF;
			Path = EasingPath.EasingLinear(CPath.Create(), 0.3f, oldVal, newVal, delegate (float t)
			{
				// The cast truncates, so going from 100 to 250 shows 175 as "1.75x" halfway; the
				// final action then sets newVal exactly.
				DisplayKF = (ulong)t;
				WinText.text = string.Format("{0:F2}x", DisplayKF * 0.01);
			}).Action(delegate
			{
				DisplayKF = newVal;
				WinText.text = string.Format("{0:F2}x", DisplayKF * 0.01);
			});
		}
	}
}
