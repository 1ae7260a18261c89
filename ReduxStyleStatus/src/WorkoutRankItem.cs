/*
 * Component for one ranking row, holding its text fields and three indicator images, each with its
 * own sprite array.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class WorkoutRankItem : MonoBehaviour
{
	public Text rankText;
	public Text nameText;
	public Text candenceText;
	public Text scoreText;
	public Image heartRateImg;
	public Image powerImg;
	public Image candenceImg;

	public Sprite[] heartSps;
	public Sprite[] powerSps;
	public Sprite[] candenceSps;
	public void SetContent()
	{

	}
}
