/*
 * On entering the state, picks a weighted idle index: 0 five times in nine, 1 three times, 2 once.
 */
using UnityEngine;


public class IdelStateMachine : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		int[] randomTable = new int[]{ 
			0 , 0 , 0 , 0 , 0 ,
			1 , 1 , 1 ,
			2
		};
		int random = Random.Range(0, randomTable.Length);
		animator.SetInteger("RandomIdle", randomTable[random]);
	}
}
