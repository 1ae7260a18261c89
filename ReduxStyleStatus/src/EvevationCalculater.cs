/*
 * Sums elevation gain from successive samples, ignoring rises or falls of 3.5 units or less.
 */
using UnityEngine;

public class EvevationCalculater
{
	public enum ElevationChangeType
	{
		Stable,
		Up,
		Down,
	}
	float max, min, total;
	ElevationChangeType type;
	bool addLast = false;
	/// <summary>
	/// Samples 5, 10, 6, 12 return 5, 10, 10, 16: the drop to 6 banks the climb of 10, then the
	/// next climb restarts from 6.
	/// </summary>
	public float AddElevation(float curEle)
	{
		if (curEle - min > 3.5f)
		{
			if (type == ElevationChangeType.Down)
			{
				max = min;
			}
			type = ElevationChangeType.Up;
			addLast = false;
		}
		else if (max - curEle > 3.5f)
		{
			if (type == ElevationChangeType.Up)
			{
				total += (max - min);
				addLast = true;
				min = max;
			}
			type = ElevationChangeType.Down;
		}

		if (type == ElevationChangeType.Up)
			max = Mathf.Max(max, curEle);
		else if (type == ElevationChangeType.Down)
			min = Mathf.Min(min, curEle);

		if (!addLast)
			return total + max - min;
		else
		{
			return total;
		}
	}
}
