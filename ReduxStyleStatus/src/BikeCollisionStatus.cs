/*
 * Picks a lane-aligned lateral offset for a bike and tweens toward it so it steers around nearby
 * riders. QueryOffset scans neighbours in the bike's rank list, marks the lanes they occupy, picks
 * a free nearby lane and animates offset there with a small random jitter. SetOffset snaps a
 * starting offset onto a lane. The dir flag sets the sign of lane ids and decides which neighbours
 * count as ahead.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class BikeCollisionStatus : MonoBehaviour
{
	public float offset;
	public bool useMultipleOffset;
	public float targetOffset;
	public MBike selfBike;

	/// <summary>
	/// Set while a tween runs; QueryOffset then returns offset unchanged.
	/// </summary>
	bool duringOffseting;
	public float randomOffsetAdd;

	void Start()
	{
	}

	void PreSetting()
	{
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 8)
		{
			centerTrackIdx = 2;
		}
	}

	public void SetOffset(float offset)
	{
		PreSetting();
		this.offset = offset;

		int calciIdx = GetTrackIdFromOffset(offset, selfBike.Direction);
		// Offsets past the limit fall back to the centre lane on dir's side; with centerTrackIdx 4
		// the limit is lane 7, at 4.4.
		if (offset > GetLimitOffset() || offset <= -GetLimitOffset())
		{
			calciIdx = centerTrackIdx * (selfBike.Direction ? 1 : -1);
		}
		targetOffset = GetOffsetFromTrackId(calciIdx);

		this.offset = targetOffset;
	}

	/// <summary>
	/// Rounds an offset to a signed lane id without using dir, e.g. 0.9 gives round(1.2/0.7)=2 and
	/// -0.9 gives -2.
	/// </summary>
	private int GetTrackFromOffset(float offset)
	{
		if (offset > 0)
		{
			return Mathf.RoundToInt((offset + 0.5f - 0.2f) / trackWidth);
		}
		else
		{
			return Mathf.RoundToInt((offset + 0.2f - 0.5f) / trackWidth);
		}
	}

	public float GetLimitOffset()
	{
		return GetOffsetFromTrackId(centerTrackIdx * 2 - 1);
	}

	/// <summary>
	/// Lane 1 sits at 0.2, lane 2 at 0.9 and lane -1 at -0.2; id 0 maps to 0.5.
	/// </summary>
	public float GetOffsetFromTrackId(int idx)
	{
		if (idx > 0)
		{
			return 0.2f + ((idx - 1) * trackWidth);
		}
		else
		{
			return -0.2f + ((idx + 1) * trackWidth);
		}
	}

	public int GetTrackIdFromOffset(float offset, bool dir)
	{
		if (dir)
		{
			return Mathf.RoundToInt((offset - 0.2f) / trackWidth + 1);
		}
		else
		{
			return Mathf.RoundToInt((offset + 0.2f) / trackWidth - 1);
		}
	}

	float frontSearchDistance = 7f;
	int maxConsiderBikeCount = 10;
	private void GatherCollisionInfo(bool dir)
	{
		var currentDistance = selfBike.CurrentDistance;
		HashSet<int> trackHash = new HashSet<int>();
		LinkedListNode<BoardItemContent> current = selfBike.boardRank.Previous, backTrack = selfBike.boardRank.Next;
		if (!dir)
		{
			current = selfBike.boardRank.Next;
			backTrack = selfBike.boardRank.Previous;
		}
		int considerCount = 0;
		bool isTargetTaken = false;
		while (current != null && considerCount < maxConsiderBikeCount && Mathf.Abs(current.Value.bike.CurrentDistance - currentDistance) < frontSearchDistance)
		{
			considerCount++;
			// A bike ahead blocks its lane only if the closing speed exceeds the distance gap
			// minus one bike length.
			if (selfBike.Speed - current.Value.bike.Speed >
				Mathf.Abs(current.Value.bike.CurrentDistance - currentDistance) - bikeLength)
			{
				trackHash.Add(GetTrackFromOffset(current.Value.bike.TargetOffset));
				if (Mathf.Approximately(current.Value.bike.TargetOffset, targetOffset))
				{
					isTargetTaken = true;
				}
			}
			if (dir)
			{
				current = current.Previous;
			}
			else
			{
				current = current.Next;
			}
		}
		considerCount = 0;
		// Bikes within 2.16 units behind block their lanes unless they aim at our current target.
		while (backTrack != null && considerCount < maxConsiderBikeCount / 2 && Mathf.Abs(backTrack.Value.bike.CurrentDistance - currentDistance) < bikeLength * 1.2f)
		{
			considerCount++;
			if (!Mathf.Approximately(backTrack.Value.bike.TargetOffset, targetOffset))
			{
				trackHash.Add(GetTrackFromOffset(backTrack.Value.bike.TargetOffset));
			}
			if (dir)
			{
				backTrack = backTrack.Next;
			}
			else
			{
				backTrack = backTrack.Previous;
			}
		}
		targetOffset = GetAvailiableTargetOffset(targetOffset, dir, trackHash, isTargetTaken);
	}

	public int centerTrackIdx = 4;
	private float GetAvailiableTargetOffset(float currentOffset, bool dir, HashSet<int> taken, bool shouldOffset)
	{
		var calciIdx = GetTrackFromOffset(currentOffset);

		int jump = 0;
		int sign = 1;
		int target = centerTrackIdx;
		// Candidates go outward from centerTrackIdx in alternating order: 4, 3, 5, 2, 6, 1, 7 by
		// default, negated when dir is false. The first untaken lane within one lane of the
		// current lane is returned as an offset.
		while (target > 0)
		{
			sign *= -1;
			jump++;
			var idx = target;
			if (!dir)
			{
				idx = -target;
			}
			if (!taken.Contains(idx) && Mathf.Abs(calciIdx - idx) < 2)
			{
				return GetOffsetFromTrackId(idx);
			}
			target = target + jump * sign;
		}
		// With no candidate, keep the current offset but mirror it onto dir's side.
		if (currentOffset < 0 && dir)
		{
			currentOffset = -currentOffset;
		}
		else if (currentOffset > 0 && !dir)
		{
			currentOffset = -currentOffset;
		}
		return currentOffset;
	}

	public float trackWidth = 0.7f;
	private float randomTrackBase = 0.15f;
	private float bikeLength = 1.8f;

	public float QueryOffset(bool dir)
	{
		if (duringOffseting || selfBike.Speed < 0.1f || selfBike.boardRank == null)
		{
			return offset;
		}
		GatherCollisionInfo(dir);
		if (!Mathf.Approximately(offset - randomOffsetAdd, targetOffset) && !duringOffseting)
		{
			randomOffsetAdd = Random.Range(-randomTrackBase, randomTrackBase);
			duringOffseting = true;
			// Duration equals the distance, so offset moves one unit per second; on completion the
			// exact end value is set and the guard is cleared.
			DOTween.To(() =>
			{
				return offset;
			},
			(o) =>
			{
				offset = o;
			}, targetOffset + randomOffsetAdd, Mathf.Abs(targetOffset - offset)).OnComplete(() =>
			{
				duringOffseting = false;
				offset = targetOffset + randomOffsetAdd;
			}).SetAutoKill(true);
		}

		return offset;
	}
}
