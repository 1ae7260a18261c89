/*
 * Parses a survey JSON array into questionList, replacing its previous contents. Each row yields
 * one Question, with its title taken from the row and its options copied in array order.
 */
using System.Collections.Generic;
using Utils;
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// 问卷调查题目信息
/// </summary>
public class Question {
    public string title;
    public List<string> optionList = new List<string>();
}
public class QuestionMan {
    public List<Question> questionList = new List<Question>();
    public void ParseQuestion(JsonData data) {
        questionList.Clear();
        for (int i = 0; i < data.Count; i++) {
            var question = new Question();
            question.title = (string)data[i]["title"];
            for(int j = 0; j < data[i]["options"].Count; j++) {
                question.optionList.Add((string)data[i]["options"][j]);
            }
            questionList.Add(question);
        }
    }
}
