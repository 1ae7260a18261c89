/*
 * Exposes the road-challenge status shared through GameStatusManager; RoadChanllengeStatus adds no
 * fields, so Refresh, which only bumps the version, is the only action.
 */
using UnityEngine;

namespace ReduxStyleStatus
{
	public class RoadChanllengeStatus : GameStatusBase
	{
		public RoadChanllengeStatus(GameStatusBase p) : base(p)
		{
		}
	}

	public class RoadChallengeReducer : RootReducer
	{
		private RoadChanllengeStatus status;

		public RoadChallengeReducer()
		{
            statusManager = GameStatusManager.Inst();
            status = statusManager.status.roadStatus;
		}

		public RoadChanllengeStatus GetCurrentStatus()
		{
			return status;
		}

		public void Refresh()
		{
			status.IncreaseVersion();
		}
	}
}
