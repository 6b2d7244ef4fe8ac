/*
 * Animates one plinko ball down a precomputed chain of nails as queued Bezier segments, then
 * settles its outcome. BeginDrop queues an entry segment onto the first nail, then one
 * QueueNextPart step per nail pair, which is sometimes a two-stage AddBouncePart instead. Last it
 * queues a gate win, a bonus hand-off or SendOut. Each queued action overwrites the shared
 * startPos, midPoint, endPos and rotationSpeed just before its easing reads them. durationList
 * backs ETA, which PlinkoGate uses to order arriving balls, and Update halts motion while the game
 * is paused or the ball is frozen.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using org.ElvoMex.Core;
using org.ElvoMex.Core.Path;

namespace SolreTec.Plinko
{
	public class PlinkoBall : Binder
	{
		/// <summary>
		/// Randomised shape of one segment: the Y range offsets the control point from the segment
		/// start, and the X range places it as a 0–1 fraction between start and end x.
		/// </summary>
		[Serializable]
		public struct AnimationPart
		{
			public float Duration;

			[Space(5)]
			public float MidpointYMin;
			public float MidpointYMax;

			[Space(5)]
			public float MidpointX_NormalizedMin;
			public float MidpointX_NormalizedMax;

			public readonly float MidpointY => UnityEngine.Random.Range(MidpointYMin, MidpointYMax);
			public readonly float MidpointX_Normalized => UnityEngine.Random.Range(MidpointX_NormalizedMin, MidpointX_NormalizedMax);
		}

		public float eta;
		/// <summary>
		/// Sums the durations of the steps after CurrentPathPlace and adds the unfinished share of
		/// the current one. Durations 0.5, 0.4 and 0.6 with place 0 and currentSegmentT 0.5 give
		/// 0.4 + 0.6 + 0.5 × 0.5 = 1.25. The entry segment is not counted.
		/// </summary>
		public float ETA
		{
			get
			{
				return durationList.TakeLast(durationList.Count - CurrentPathPlace - 1).Sum() + (durationList[CurrentPathPlace] * (1 - currentSegmentT));
			}
		}
		public DropData DropData;
		public int CurrentPathPlace;

		public Transform BallRotation;

		public AnimationPart[] DownParts;
		public AnimationPart[] SideParts;
		public AnimationPart BouncePart;

		public AnimationPart StartPart;

		/// <summary>
		/// Holds one entry per step, appended in queue order and read back as
		/// durationList[currentPathID]. Steps must therefore be queued for ids 0, 1, 2 … right
		/// after the list is cleared.
		/// </summary>
		private List<float> durationList = new();

		public float MinRotation = 5;
		public float MaxRotation = 35;

		public PathItem[] path;

		[Space(5)]
		public Animator Anima;
		public Image BallImage;
		public Sprite BallNormal, BallGold;
		public ParticleSystem GoldPS;

		private bool frozen;
		private CPath freezePath = null;

		protected override void BindOnStart()
		{
			AutoBind<bool>("OnIsFreeGameModeChanged", OnFreeGameSwitch);
		}

		/// <summary>
		/// In free-game mode every non-free ball freezes, and so does a ball without DropData.
		/// Leaving the mode only resets the animator flag, and frozen itself is cleared by
		/// A_SetUnfrozen or BeginDrop.
		/// </summary>
		private void OnFreeGameSwitch(bool freeGame)
		{
			if (freeGame)
			{
				frozen = DropData == null || !(DropData.FreeBall);

				if (gameObject.activeInHierarchy)
				{
					Anima.SetBool("Frozen", frozen);
				}
			}
			else
			{
				if (gameObject.activeInHierarchy)
				{
					Anima.SetBool("Frozen", false);
				}
			}
		}

		public void A_SetUnfrozen()
		{
			frozen = false;
		}

		#region PathController
		Vector3 startPos;
		Vector3 midPoint;
		Vector3 endPos;

		float currentSegmentT;

		float rotationSpeed;

		/// <summary>
		/// Needs DropData and a non-empty path. A previous drop's path is stopped and replaced, so
		/// calling this again restarts the ball.
		/// </summary>
		public void BeginDrop(Vector3 startPos, Quaternion startRot, float startRotationSpeed)
		{
			frozen = false;
			Anima.SetBool("Frozen", false);

			if (DropData.FreeBall)
			{
				BallImage.sprite = BallGold;
				GoldPS.Play();
			}
			else
			{
				BallImage.sprite = BallNormal;
			}

			Model.Get<List<PlinkoBall>>("DroppedBallsList", new List<PlinkoBall>()).Add(this);
			Model.Refresh("DroppedBallsList");

			CurrentPathPlace = 0;

			transform.SetPositionAndRotation(startPos, startRot);
			rotationSpeed = startRotationSpeed;

			Path?.StopPath();
			durationList.Clear();

			Path = CPath.Create();

			Nail firstNail = path[0].Nail;
			Vector3 endPos = firstNail.GetTopHitPos();

			// The landing side on the first nail follows the next move: right for Right or
			// BottomRight, left for BottomLeft or Left, and top otherwise.
			if (path.Length > 1)
			{
				endPos = path[1].Dir switch
				{
					PathItem.Dirs.Right => firstNail.GetRandomRightHitPos(),
					PathItem.Dirs.BottomRight => firstNail.GetRandomRightHitPos(),
					PathItem.Dirs.BottomLeft => firstNail.GetRandomLeftHitPos(),
					PathItem.Dirs.Left => firstNail.GetRandomLeftHitPos(),
					_ => firstNail.GetTopHitPos(),
				};
			}

			midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, StartPart.MidpointX_Normalized), startPos.y + StartPart.MidpointY, 0);

			float startFrameDuration;

			if (path[0].GridPos.y < 1)
			{
				startFrameDuration = 0.16f;
			}
			else
			{
				startFrameDuration = 0.24f;
			}

			// This closure reads the startPos parameter and the local endPos, not the fields, and
			// leaves currentSegmentT unchanged.
			EasingPath.EasingLinear(Path, startFrameDuration, 0, 1, delegate (float t)
			{
				transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
			});

			for (int i = 0; i < path.Length - 1; i++)
			{
				QueueNextPart(i);
			}

			PathItem last = path[^1];

			// Win and Bonus balls register with the gate now so it can preview their multiplier;
			// the queued action runs only after the last step.
			if (DropData.State == DropData.BallTypes.Win)
			{
				last.Gate.NewIncoming(this);

				Path.Action(() =>
				{
					last.Gate.SendWin(this);
					Model.Get<GameLogic>("GameLogicInstance").AddWinAmount(DropData.WinAmount);

					gameObject.SetActive(false);
					Model.Get<List<PlinkoBall>>("DroppedBallsList", new List<PlinkoBall>()).Remove(this);
					Model.Refresh("DroppedBallsList");
				});
			}
			else if (DropData.State == DropData.BallTypes.Bonus)
			{
				last.Gate.NewIncoming(this);

				Path.Action(() =>
				{
					last.Gate.SendWin(this);

					gameObject.SetActive(false);
					Model.Get<List<PlinkoBall>>("DroppedBallsList", new List<PlinkoBall>()).Remove(this);
					Model.Refresh("DroppedBallsList");

					Model.Set("PlinkoWheelBonusData", DropData.BonusInfo);
					Fsm.Invoke("FSMHitBonus");
				});
			}
			else
			{
				// Lose balls exit through the last nail's first outward bottom neighbour, and
				// First throws if there is none.
				PathItem.Dirs outDir = last.Nail.Near.First(
						x => x.Type == PathItem.Types.Out &&
						(x.Dir == PathItem.Dirs.BottomRight || x.Dir == PathItem.Dirs.BottomLeft)
					).Dir;

				SendOut(last.Nail, outDir);
			}
		}

		/// <summary>
		/// Queues the move from path[currentPathID] to path[currentPathID + 1]. Take a ball that
		/// goes BottomRight from a nail with a right neighbour and then turns left, or the mirror
		/// case. Random.Range(0, 3) yields 0, 1 or 2, and values 1 and 2 take a bounce, so that
		/// happens two times in three.
		/// </summary>
		public void QueueNextPart(int currentPathID)
		{
			if (path.Length > currentPathID + 2)
			{
				if (path[currentPathID + 1].Dir == PathItem.Dirs.BottomRight && path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Right).Nail != null && (path[currentPathID + 2].Dir == PathItem.Dirs.BottomLeft || path[currentPathID + 2].Dir == PathItem.Dirs.Left))
				{
					if (UnityEngine.Random.Range(0, 3) > 0)
					{
						AddBouncePart(currentPathID);
						return;
					}
				}
				else if (path[currentPathID + 1].Dir == PathItem.Dirs.BottomLeft && path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Left).Nail != null && (path[currentPathID + 2].Dir == PathItem.Dirs.BottomRight || (path[currentPathID + 2].Dir == PathItem.Dirs.Right)))
				{
					if (UnityEngine.Random.Range(0, 3) > 0)
					{
						AddBouncePart(currentPathID);
						return;
					}
				}
			}

			Nail from = path[currentPathID].Nail;
			Nail to = path[currentPathID + 1].Nail;

			PathItem.Dirs dir = path[currentPathID + 1].Dir;

			AnimationPart srcPart = dir switch
			{
				PathItem.Dirs.Right => SideParts[UnityEngine.Random.Range(0, SideParts.Length)],
				PathItem.Dirs.Left => SideParts[UnityEngine.Random.Range(0, SideParts.Length)],
				_ => DownParts[UnityEngine.Random.Range(0, DownParts.Length)],
			};

			durationList.Add(srcPart.Duration * UnityEngine.Random.Range(0.9f, 1.1f));

			// The action runs only when the queue reaches it, so the segment starts from wherever
			// the ball actually is at that moment.
			EasingPath.EasingLinear(Path.Action(delegate
			{
				CurrentPathPlace = currentPathID;

				from.Hit();

				startPos = transform.position;
				endPos = to.GetTopHitPos();

				if (path.Length > currentPathID + 2)
				{
					endPos = path[currentPathID + 2].Dir switch
					{
						PathItem.Dirs.Right => to.GetRandomRightHitPos(),
						PathItem.Dirs.BottomRight => to.GetRandomRightHitPos(),
						PathItem.Dirs.BottomLeft => to.GetRandomLeftHitPos(),
						PathItem.Dirs.Left => to.GetRandomLeftHitPos(),
						_ => to.GetTopHitPos(),
					};
				}

				midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY, 0);

				rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);

				if (dir == PathItem.Dirs.Left || dir == PathItem.Dirs.BottomRight || dir == PathItem.Dirs.TopRight)
				{
					rotationSpeed *= -1;
				}
			}), durationList[currentPathID], 0, 1, delegate (float t)
			{
				currentSegmentT = t;
				transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
			});
		}

		/// <summary>
		/// Splits one step's duration in two: 55% flying to the facing side of the neighbouring
		/// nail, then 45% from there onto the target nail. CurrentPathPlace is not updated in this
		/// step.
		/// </summary>
		public void AddBouncePart(int currentPathID)
		{
			Nail bounceTarget;

			Nail from = path[currentPathID].Nail;
			Nail to = path[currentPathID + 1].Nail;

			PathItem.Dirs dir = path[currentPathID + 1].Dir;

			if (dir == PathItem.Dirs.BottomRight)
			{
				bounceTarget = path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Right).Nail;
			}
			else
			{
				bounceTarget = path[currentPathID].Nail.Near.First(x => x.Dir == PathItem.Dirs.Left).Nail;
			}

			AnimationPart srcPart = BouncePart;

			durationList.Add(srcPart.Duration * UnityEngine.Random.Range(0.9f, 1.1f));

			EasingPath.EasingLinear(EasingPath.EasingLinear(Path.Action(delegate
			{
				from.Hit();

				startPos = transform.position;
				if (dir == PathItem.Dirs.BottomRight)
				{
					endPos = bounceTarget.GetLeftSideBouncePos();
				}
				else
				{
					endPos = bounceTarget.GetRightSideBouncePos();
				}

				midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY, 0);

				rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);

				if (dir == PathItem.Dirs.Left || dir == PathItem.Dirs.BottomRight || dir == PathItem.Dirs.TopRight)
				{
					rotationSpeed *= -1;
				}
			}), durationList[currentPathID] * 0.55f, 0, 1, delegate (float t)
			{
				// Maps both halves onto one 0–1 progress: t 0.5 gives 0.275 here and 0.775 in the
				// second half.
				currentSegmentT = t * 0.55f;
				transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
			}).Action(delegate
			{
				rotationSpeed *= -1;

				bounceTarget.Hit();

				startPos = transform.position;
				endPos = to.GetTopHitPos();

				if (path.Length > currentPathID + 2)
				{
					endPos = path[currentPathID + 2].Dir switch
					{
						PathItem.Dirs.Right => to.GetRandomRightHitPos(),
						PathItem.Dirs.BottomRight => to.GetRandomRightHitPos(),
						PathItem.Dirs.BottomLeft => to.GetRandomLeftHitPos(),
						PathItem.Dirs.Left => to.GetRandomLeftHitPos(),
						_ => to.GetTopHitPos(),
					};
				}

				midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY, 0);

				rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);

				if (dir == PathItem.Dirs.Left || dir == PathItem.Dirs.BottomRight || dir == PathItem.Dirs.TopRight)
				{
					rotationSpeed *= -1;
				}
			}), durationList[currentPathID] * 0.45f, 0, 1, delegate (float t)
			{
				currentSegmentT = 0.55f + (t * 0.45f);
				transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
			});
		}

		/// <summary>
		/// Last leg of a losing ball: unregisters it, hits the nail, arcs 50 units down and 3
		/// sideways over 1.5–1.8 s, then deactivates it. The sideways offset goes left for
		/// BottomLeft, Left and TopLeft.
		/// </summary>
		public void SendOut(Nail from, PathItem.Dirs outDir)
		{
			AnimationPart srcPart = DownParts[UnityEngine.Random.Range(0, DownParts.Length)];

			bool outSent = false;

			EasingPath.EasingLinear(Path.Action(delegate
			{
				Model.Get<List<PlinkoBall>>("DroppedBallsList", new List<PlinkoBall>()).Remove(this);
				Model.Refresh("DroppedBallsList");

				from.Hit();

				startPos = transform.position;

				var dropAngleX = 3;
				var dropAngleY = 50;

				endPos = outDir switch
				{
					PathItem.Dirs.BottomLeft => new Vector3(startPos.x - dropAngleX, startPos.y - dropAngleY, 0),
					PathItem.Dirs.Left => new Vector3(startPos.x - dropAngleX, startPos.y - dropAngleY, 0),
					PathItem.Dirs.TopLeft => new Vector3(startPos.x - dropAngleX, startPos.y - dropAngleY, 0),
					_ => new Vector3(startPos.x + dropAngleX, startPos.y - dropAngleY, 0),
				};

				midPoint = new Vector3(Mathf.Lerp(startPos.x, endPos.x, srcPart.MidpointX_Normalized), startPos.y + srcPart.MidpointY, 0);
				rotationSpeed = UnityEngine.Random.Range(MinRotation, MaxRotation);

				if (outDir == PathItem.Dirs.Left || outDir == PathItem.Dirs.BottomRight || outDir == PathItem.Dirs.TopRight)
				{
					rotationSpeed *= -1;
				}
			}), UnityEngine.Random.Range(1.5f, 1.8f), 0, 1, delegate (float t)
			{
				// Fires the out event once, after t passes 0.1; the side comes from the sign of
				// the anchored x position, not from outDir.
				if (!outSent && t > 0.1f)
				{
					outSent = true;

					if (GetComponent<RectTransform>().anchoredPosition.x > 0)
					{
						Model.EventManager.Invoke("OutR_UI", transform.position);
					}
					else
					{
						Model.EventManager.Invoke("OutL_UI", transform.position);
					}
				}

				transform.position = QuadraticBezierLerp(startPos, midPoint, endPos, t);
			}).Action(delegate
			{
				gameObject.SetActive(false);
			});
		}

		protected override void Update()
		{
			if (Model.GetBool("IsGamePaused"))
			{
				return;
			}

			if (frozen)
			{
				return;
			}

			UpdatePaths(Time.deltaTime);

			if (rotationSpeed != 0)
			{
				// rotationSpeed is scaled by 100 into degrees per second, so a speed of 20 spins
				// the ball 2000° a second.
				BallRotation.rotation = Quaternion.Euler(0, 0, BallRotation.eulerAngles.z + (rotationSpeed * 100 * Time.deltaTime));
			}
		}

		/// <summary>
		/// Quadratic Bezier by nested lerps: at t 0.5 it is 0.25 start + 0.5 mid + 0.25 end, so the
		/// curve reaches only halfway to the control point.
		/// </summary>
		public Vector3 QuadraticBezierLerp(Vector3 start, Vector3 mid, Vector3 end, float t)
		{
			return Vector3.Lerp(Vector3.Lerp(start, mid, t), Vector3.Lerp(mid, end, t), t);
		}
		#endregion PathController
	}

	public class DropData
	{
		public ulong WinAmount;
		/// <summary>
		/// Multiplier in hundredths; gates show 150 as "1.50x".
		/// </summary>
		public ulong TargetKF;
		public bool FreeBall;
		public ulong FreeBallNextKF;

		public enum BallTypes
		{
			Lose = 0,
			Win = 1,
			Bonus = 2
		}

		public BallTypes State;

		public BonusData BonusInfo;

		public int TargetGateID = -1;

		public IList<int> ReceivedKfs;
	}

	public class BonusData
	{
		public string EventName;
		public int FreeDrops;
		public ulong WinAmount;
	}
}
