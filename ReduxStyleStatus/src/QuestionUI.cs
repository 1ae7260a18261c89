/*
 * Runs a questionnaire panel. Each time it is enabled it shows a health notice, fetches the
 * questions into the question manager and starts at the first one. SetContent rebuilds the answer
 * items under parentTrans to match each question's options. EnterNextQuestion records an answer
 * and advances; after the last question, all answers are posted and the returned score is offered
 * in a confirm alert. Accepting saves the score and closes the panel through IndexReducer, while
 * the other choice restarts the test.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using Models;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class QuestionUI : MonoBehaviour
{
    public Text topTitlText;
    public Text questionTitleText;
    public AnswerItem answerItem;
    /// <summary>
    /// Total question count, set by Init and shown as the denominator in the title.
    /// </summary>
    public int questionNum;
    /// <summary>
    /// Zero-based index of the current question.
    /// </summary>
    public int selectQuestionNum;
    public Button noneBtn;
    public Button confirmBtn;
    public Transform parentTrans;
    public Button closeBtn;
    public GameObject healthConfirm;
    public GameObject questionDetail;
    
    /// <summary>
    /// Answers in question order, sent as the content array when scoring.
    /// </summary>
    public List<int> answerList = new List<int>();
    
	void Start () {

	    closeBtn.onClick.AddListener(() =>
	    {
	        ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetQuestionUIStatus(false);
	    });
	    
        noneBtn.onClick.AddListener(() =>
	    {
	        ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetQuestionUIStatus(false);

	    });

	    confirmBtn.onClick.AddListener(() =>
	    {
	        // Confirm hides the health notice and reveals the questions and the progress title.
	        healthConfirm.SetActiveFast(false);
            questionDetail.SetActiveFast(true);
	        topTitlText.gameObject.SetActiveFast(true);
	    });
	}

    void OnEnable()
    {
        // Every enable resets to the health notice with the title hidden and refetches; on success
        // ParseQuestion fills questionList and Init restarts at the first question, while on
        // failure only the loader is hidden and the code logged.
        healthConfirm.SetActiveFast(true);
        topTitlText.gameObject.SetActiveFast(false);
        GameController.manager.loadingUI.ShowWithText("");
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + RequestUrl.getQuestionUrl,
            GameController.manager.serverToken, data =>
            {
                Debug.Log(data.ToJson());
                GameController.manager.loadingUI.Hide();
                GameController.manager.questionMan.ParseQuestion(data);
                Init();
            }, code =>
            {
                GameController.manager.loadingUI.Hide();
                Debug.Log("code : " + code);
            }));
    }

    void SetContent(List<Question> list)
    {
        // Past the last question there is nothing to show, so it returns without changing the
        // view.
        if (selectQuestionNum >= GameController.manager.questionMan.questionList.Count)
            return;
        // Example: index 0 of 5 questions shows (1/5).
        topTitlText.text = "EXERCISE ABILITY TEST (" + (selectQuestionNum + 1) + "/" + questionNum + ")";
        questionTitleText.text =list[selectQuestionNum].title;
        AnswerItem[] aItems = parentTrans.GetComponentsInChildren<AnswerItem>();
        int itemLenght = aItems.Length;
        int option = list[selectQuestionNum].optionList.Count;
        // Adds or destroys answer items so their count matches the options: 2 items for 4 options
        // instantiates 2 more, and 5 items for 3 options destroys items 3 and 4.
        if (itemLenght < option)
        {
            for (int i = 0; i <option - itemLenght; i++)
            {
                Instantiate(answerItem, parentTrans);
            }
        }
        else if (itemLenght > option)
        {
            for (int i = option; i < itemLenght; i++)
            {
                Destroy(aItems[i].gameObject);
            }
        }

        // Fetched again because new instances are not in the first array; Destroy takes effect at
        // the end of the frame, so destroyed items may still be listed, but only the first
        // option-count items are filled.
        aItems = parentTrans.GetComponentsInChildren<AnswerItem>();
        for (int i = 0; i < option; i++)
        {
            aItems[i].SetContent(list[selectQuestionNum].optionList[i]);
        }
    }

    /// <summary>
    /// When the index reaches the question count the score is requested, and the SetContent call
    /// that follows returns early because the index is out of range.
    /// </summary>
    public void EnterNextQuestion(int answerNum)
    {
        answerList.Add(answerNum);
        selectQuestionNum++;
        if (selectQuestionNum >= GameController.manager.questionMan.questionList.Count)
        {
            //返回结果
            GetQuestionScore();
        }

        SetContent(GameController.manager.questionMan.questionList);
    }

    public void GetQuestionScore()
    {
        GameController.manager.loadingUI.ShowWithText("");
        StringBuilder stringBuilder = new StringBuilder();
        JsonWriter writer = new JsonWriter(stringBuilder);
        writer.WriteObjectStart();

        writer.WritePropertyName("content");
        writer.WriteArrayStart();
        for (int i = 0; i < answerList.Count; i++)
        {
            writer.Write(answerList[i]);
        }
        writer.WriteArrayEnd();

        writer.WriteObjectEnd();
        // The body is UTF-8 JSON such as {"content":[0,2,1]} for three answers.
        var body = Encoding.UTF8.GetBytes(stringBuilder.ToString());
        StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + RequestUrl.getQuestionScoreUrl, GameController.manager.serverToken, body, data =>
        {
            Debug.Log(data.ToJson());
            GameController.manager.loadingUI.Hide();
            int score = (int) data["socre"];
            
            string confirmTitle = "Your sports ability is <color=#FF723A>" + score + "W</color>";
            // The first callback accepts: it closes the panel, stores the score as spinAbility and
            // writes it into the FTP input. The second callback restarts the test with Init.
            GameController.manager.infoConfirmAlert.ShowWithText(confirmTitle, () =>
            {
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetQuestionUIStatus(false);
                
                GameController.manager.userInfo.spinAbility = score;
                IndexPageCtrl.Instance.indexUI.settingUI.personalSettingUI.ftpInput.text = score.ToString();
            }, () =>
            {
                Init();
            });
            
            
            
            
        }, code =>
        {
            GameController.manager.loadingUI.Hide();
            Debug.Log("code : " + code);
        }));
    }

    /// <summary>
    /// Clears the answers and restarts from the first question, taking the count from the current
    /// questionList.
    /// </summary>
    public void Init()
    {
        answerList.Clear();
        selectQuestionNum = 0;
        questionNum = GameController.manager.questionMan.questionList.Count;
        SetContent(GameController.manager.questionMan.questionList);
    }
}
