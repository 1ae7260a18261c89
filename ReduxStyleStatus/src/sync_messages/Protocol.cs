/*
 * Plain data classes for synchronized messages: an equipment value, achievement identifiers, a
 * starting track position and stage results. StageAchieve uses auto-properties. InitPosition's
 * offset defaults to 4 metres, which is to the left, when no value is set.
 */
using System;
using UnityEngine;
using LitJson;
using SmartHTTP;

namespace sync_messages
{
	//科学校正包
	[Serializable]
	public class UserEquipmentInfoBWD
	{
		public int BWD;
	}

	//勋章数据
	public class UserAchievementInfo
	{
		//赛事ID
		public string rid;
		public string tid;
		//名称
		public string name;
	}

	//初始位置
	[Serializable]
	public class InitPosition
	{
		//赛道上骑行的距离，单位米
		public float distance;
		//偏离赛道的距离，单位米，左为正，右为负
		public float offset = 4.0f;
	}

	//阶段成绩
	public class StageAchieve
	{
		public StageAchieve(){
		}

		public string type { get; set; }

		public bool direction { get; set; }

		//动作
		public string action { get; set; }

		//目标id
		public uint id { get; set; }
		//得分
		public double score { get; set; }
		//名次，从1开始
		public int rank { get; set; }
		//平均功率
		public uint NP { get; set; }
		//功重比
		public double WKG { get; set; }
		//心率
		public uint heartrate { get; set; }
		//是否有传感器
		public uint device { get; set; }
		//是否打破纪录
        public bool record { get; set; }
		//有公平模式时，标识是否触及功率线
		public uint limit { get; set; }
	}

}
