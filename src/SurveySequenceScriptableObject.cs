/*
 * Asset holding end-survey content: separate intro messages and question lists for the join and
 * reset paths, a closing message and three timing values.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New End Survey Sequence Content",
    menuName = "BrabeMex/Create End Survey Sequence Content", order = 1)]
public class SurveySequenceScriptableObject : ScriptableObject
{
    [Header ("Survey Text")]
    public string surveyIntroMessageJoin;
    public string surveyIntroMessageReset;
    public SurveyQuestion[] surveyQuestionsJoin;
    public SurveyQuestion[] surveyQuestionsReset;

    public string surveyEndMessage;

    [Header("Survey Timings")]
    public float inbetweenShowTime;
    public float checkShowTime;
    public float endScreenShowTime;

}

/// <summary>
/// Serializable, so arrays of questions can be edited inside the asset above; each question pairs a
/// type and prompt with its response strings.
/// </summary>
[System.Serializable]
public class SurveyQuestion
{
    public enum SurveyQuestionType { FiveResponse, FourResponse, ThreeResponse, TwoResponse, OneResponse };
    public SurveyQuestionType questionType;
    public string questionText;
    public string[] questionResponses;

}
