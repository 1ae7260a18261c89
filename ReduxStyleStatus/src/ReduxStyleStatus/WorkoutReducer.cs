/*
 * Holds the workout screens' state, meaning which panels are open and which category, class and
 * step are chosen, in the WorkoutStatus shared through GameStatusManager. Each reducer setter
 * writes its fields and then calls IncreaseVersion.
 */
using UnityEngine;

namespace ReduxStyleStatus
{
	public class WorkoutStatus : GameStatusBase
	{
		public bool showDetail;

		public bool showWorkoutCat;
		public bool showWorkoutDes;
		public bool showWorkoutStep;
		public bool showWorkoutRank;

		public int selectCatId;
		/// <summary>
		/// -1 means no class is chosen, the same default that SetDetailPageStatus uses.
		/// </summary>
		public long selectClassId = -1;
		public int selectStepId;

		public string selectStepName = "";

		public long workoutStepId = -1;
		public string titleText = "BLS_353";
		public bool isShowTag = true;

		public WorkoutStatus(GameStatusBase p) : base(p)
		{
			selectClassId = -1;
		}
	}

	public class WorkoutReducer : RootReducer
	{
		private WorkoutStatus status;

		public WorkoutReducer()
		{
			statusManager = GameStatusManager.Inst();
			status = statusManager.status.workoutStatus;
		}

		public WorkoutStatus GetCurrentStatus()
		{
			return status;
		}

		/// <summary>
		/// Called with only show, it also resets selectClassId to -1 and isShowTag to true, so
		/// closing the panel drops the chosen class.
		/// </summary>
		public void SetDetailPageStatus(bool show, long cid = -1, bool isShowTag = true)
		{
			status.showDetail = show;
			status.selectClassId = cid;
			status.isShowTag = isShowTag;
			status.IncreaseVersion();
		}

		public void SetTitleText(string text)
		{
			status.titleText = text;
			status.IncreaseVersion();
		}

		public void SetCatId(int catId = 0)
		{
			status.selectCatId = catId;
			status.IncreaseVersion();
		}

		public void SetStepId(int stepId)
		{
			status.selectStepId = stepId;
			status.IncreaseVersion();
		}

		public void SetStepName(string name)
		{
			status.selectStepName = name;
			status.IncreaseVersion();
		}

		public void SetCatStatus(bool showCat = true)
		{
			status.showWorkoutCat = showCat;
			status.IncreaseVersion();
		}

		public void SetWorkoutDesStatus(bool show)
		{
			status.showWorkoutDes = show;
			status.IncreaseVersion();
		}

		/// <summary>
		/// Likewise resets workoutStepId to -1 when no id is given.
		/// </summary>
		public void SetWorkoutStepStatus(bool show, long id = -1)
		{
			status.showWorkoutStep = show;
			status.workoutStepId = id;
			status.IncreaseVersion();
		}

		public void SetWorkoutRankStatus(bool show)
		{
			status.showWorkoutRank = show;
			status.IncreaseVersion();
		}

		public void Refresh()
		{
			status.IncreaseVersion();
		}
	}
}
