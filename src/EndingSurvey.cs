/*
 * Runs an end-of-game survey as a state machine driven by a coroutine. SetupSurveyRoom hides
 * everything when neither ending flag is set; otherwise it shows the start screen and starts
 * RunSurvey. RunSurvey polls _currentSurveyState each frame until StartButtonPress moves it from
 * SurveyIdle to SurveyQuestions. It then walks the question list chosen by isJoinEnding, one
 * question at a time. Response buttons only set the shared advanceQuestion flag, which RunSurvey
 * polls and clears, so any press moves on. SetUpCurrentQuestion picks which button group to show,
 * and SetQuestionText wraps the question before it goes on screen.
 */
using UnityEngine;
using System.Collections;


public class EndingSurvey : MonoBehaviour {

	public enum SurveyStates
	{
		SurveyIdle = 0,
		SurveyQuestions = 1,
		SurveyComplete = 2,
		SurveyOff = 3
	}

	/// <summary>
	/// Serialized so it shows in the Inspector; other code reads it through currentSurveyState, and
	/// only this class writes it.
	/// </summary>
	[SerializeField] SurveyStates _currentSurveyState;
	public SurveyStates currentSurveyState
	{
		get { return _currentSurveyState; }
	}
	public SurveySequenceScriptableObject tweakables;
	/// <summary>
	/// Set by any response button, and polled and cleared by RunSurvey; it is the only hand-off
	/// between button clicks and the question loop.
	/// </summary>
	bool advanceQuestion;
	public bool isMurderEnding;
	public bool isJoinEnding;

	[Header("Screen Assignments")]
	public GameObject startScreen;
	public GameObject questionScreen;
	public GameObject inbetweenScreen;
	public GameObject endScreen;

	[Header("Text Fields")]
	public TextMesh questionScreenTextMesh;
	public TextMesh endScreenTextMesh;

	public ObjectButton startButton;
	public SurveyButton responseButton;
	public SurveyButton[] responseButtonTwoResponse;
	public SurveyButton[] responseButtonThreeResponse;
	public SurveyButton[] responseButtonFourResponse;
	public SurveyButton[] responseButtonFiveResponse;
	public GameObject responseTwoButtons;
	public GameObject responseThreeButtons;
	public GameObject responseFourButtons;
	public GameObject responseFiveButtons;
	public ObjectTrigger playerCheck;

	/// <summary>
	/// Guards listener registration so that repeated SetupSurveyRoom calls do not add
	/// StartButtonPress and SurveyButtonPress twice; nothing here sets it back to false.
	/// </summary>
	bool initialized;
	/// <summary>
	/// Maximum characters per line in SetQuestionText, counting the space that joins each word to
	/// the one before it.
	/// </summary>
	public int questionLineLength = 14;

	public void SetupSurveyRoom()
	{
		// With neither ending flag set, the survey is hidden and no coroutine runs; with either
		// flag set, the room is shown and RunSurvey starts.
		if( ( (isMurderEnding == false) && (isJoinEnding == false) ) )
		{
			TurnOffSurveyObjects();
		}
		else
		{
			SetUpSceneObjects();
			GlobalCoroutineContainer.AddThread(RunSurvey(), this);
		}
	}

	void SetUpSceneObjects()
	{
		advanceQuestion = false;
		startScreen.gameObject.SetActive(true);
		questionScreen.gameObject.SetActive(false);
		inbetweenScreen.gameObject.SetActive(false);
		endScreen.gameObject.SetActive(false);

		// Only the first call adds listeners and sets SurveyIdle; later calls only reset the
		// screens and keep whatever state the survey already holds.
		if(!initialized)
		{
			startButton.onClickEvent.AddListener( StartButtonPress );
			AddSurveyListeners();
			_currentSurveyState = SurveyStates.SurveyIdle;
		}

		initialized = true;
	}

	void TurnOffSurveyObjects()
	{
		_currentSurveyState = SurveyStates.SurveyOff;
		advanceQuestion = false;
		startScreen.gameObject.SetActive(false);
		questionScreen.gameObject.SetActive(false);
		inbetweenScreen.gameObject.SetActive(false);
		endScreen.gameObject.SetActive(false);
		TurnOffAllButtons();

		// Listeners are removed only if they were added, that is, after SetUpSceneObjects has run
		// at least once.
		if(initialized)
		{
			startButton.onClickEvent.RemoveListener( StartButtonPress );
			RemoveSurveyListeners();
		}
	}

	IEnumerator RunSurvey()
	{
		// Polls once a frame, and StartButtonPress ends the wait by setting SurveyQuestions. If
		// TurnOffSurveyObjects sets SurveyOff instead, neither block below runs and the coroutine
		// simply ends.
		while(_currentSurveyState == SurveyStates.SurveyIdle)
		{
			yield return null;
		}
		if(_currentSurveyState == SurveyStates.SurveyQuestions)
		{
			startScreen.gameObject.SetActive(false);
			// The join ending uses surveyQuestionsJoin; the murder ending, the only other way to
			// reach this point, uses surveyQuestionsReset. Both loops run the same steps.
			if(isJoinEnding)
			{
		        for (int i = 0; i < tweakables.surveyQuestionsJoin.Length; ++i)
		        {
		            // Each question cycle waits inbetweenShowTime, shows the wrapped question with
		            // its buttons, and waits for a press. It then plays the sound on the question
		            // screen's parent, hides the question, waits again, and shows the in-between
		            // screen for checkShowTime. With inbetweenShowTime 1 and checkShowTime 2, each
		            // question adds 4 seconds on top of the player's answer time.
		            yield return new WaitForSeconds(tweakables.inbetweenShowTime);
		            questionScreenTextMesh.text = SetQuestionText(tweakables.surveyQuestionsJoin[i].questionText);
		            SetUpCurrentQuestion(tweakables.surveyQuestionsJoin[i]);
		            questionScreen.gameObject.SetActive(true);

		            while(advanceQuestion == false)
		            {
		                yield return null;
		            }
                    questionScreen.transform.parent.GetComponent<GvrAudioSource>().Play();
		            // Cleared before the next question so that the press just handled does not
		            // also skip the next one.
		            advanceQuestion = false;
		            questionScreen.gameObject.SetActive(false);

		            yield return new WaitForSeconds(tweakables.inbetweenShowTime);
		            inbetweenScreen.gameObject.SetActive(true);

		            yield return new WaitForSeconds(tweakables.checkShowTime);
		            inbetweenScreen.gameObject.SetActive(false);
		        }
			}else{
		        for (int i = 0; i < tweakables.surveyQuestionsReset.Length; ++i)
		        {
		            yield return new WaitForSeconds(tweakables.inbetweenShowTime);
		            questionScreenTextMesh.text = SetQuestionText(tweakables.surveyQuestionsReset[i].questionText);
		            SetUpCurrentQuestion(tweakables.surveyQuestionsReset[i]);
		            questionScreen.gameObject.SetActive(true);

		            while(advanceQuestion == false)
		            {
		                yield return null;
		            }
                    questionScreen.transform.parent.GetComponent<GvrAudioSource>().Play();
		            advanceQuestion = false;
		            questionScreen.gameObject.SetActive(false);

		            yield return new WaitForSeconds(tweakables.inbetweenShowTime);
		            inbetweenScreen.gameObject.SetActive(true);

		            yield return new WaitForSeconds(tweakables.checkShowTime);
		            inbetweenScreen.gameObject.SetActive(false);
		        }
			}
	        // After the last question comes one more pause; setting SurveyComplete then lets the
	        // block below run in the same coroutine.
	        yield return new WaitForSeconds(tweakables.inbetweenShowTime);
			_currentSurveyState = SurveyStates.SurveyComplete;
		}

		if(_currentSurveyState == SurveyStates.SurveyComplete)
		{
			endScreen.gameObject.SetActive(true);
			endScreen.GetComponent<GvrAudioSource>().Play();

			yield return new WaitForSeconds(tweakables.endScreenShowTime);

			endScreen.gameObject.SetActive(false);
			// SurveyOff marks the survey finished, and nothing in this class restarts it.
			_currentSurveyState = SurveyStates.SurveyOff;
		}
	}

	void SetUpCurrentQuestion(SurveyQuestion targetQuestion)
	{
		// Hides every button first so that only the group matching this question's type is left
		// visible.
		TurnOffAllButtons();

		if(targetQuestion.questionType == SurveyQuestion.SurveyQuestionType.OneResponse)
		{
			// Response text is taken from questionResponses by button index, so a question needs
			// at least as many responses as its group has buttons (one for OneResponse).
			responseButton.SetResponseText(targetQuestion.questionResponses[0]);
			responseButton.gameObject.SetActive(true);
		}

		if(targetQuestion.questionType == SurveyQuestion.SurveyQuestionType.TwoResponse)
		{
			for(int i = 0; i < responseButtonTwoResponse.Length; ++i)
			{
				responseButtonTwoResponse[i].SetResponseText(targetQuestion.questionResponses[i]);
				responseButtonTwoResponse[i].gameObject.SetActive(true);
				// Set inside the loop, so a group container is turned on only if its button array
				// is non-empty.
				responseTwoButtons.SetActive(true);
			}
		}

		if(targetQuestion.questionType == SurveyQuestion.SurveyQuestionType.ThreeResponse)
		{
			for(int i = 0; i < responseButtonThreeResponse.Length; ++i)
			{
				responseButtonThreeResponse[i].SetResponseText(targetQuestion.questionResponses[i]);
				responseButtonThreeResponse[i].gameObject.SetActive(true);
				responseThreeButtons.SetActive(true);
			}
		}
		if(targetQuestion.questionType == SurveyQuestion.SurveyQuestionType.FourResponse)
		{
			for(int i = 0; i < responseButtonFourResponse.Length; ++i)
			{
				responseButtonFourResponse[i].SetResponseText(targetQuestion.questionResponses[i]);
				responseButtonFourResponse[i].gameObject.SetActive(true);
				responseFourButtons.SetActive(true);
			}
		}
		if(targetQuestion.questionType == SurveyQuestion.SurveyQuestionType.FiveResponse)
		{
			for(int i = 0; i < responseButtonFiveResponse.Length; ++i)
			{
				responseButtonFiveResponse[i].SetResponseText(targetQuestion.questionResponses[i]);
				responseButtonFiveResponse[i].gameObject.SetActive(true);
				responseFiveButtons.SetActive(true);
			}
		}
	}

	//Starts the Survey Sequence
	void StartButtonPress()
	{
		_currentSurveyState = SurveyStates.SurveyQuestions;
		// Removing itself makes the start button work once, so a later press cannot set
		// SurveyQuestions again after the survey has moved on.
		startButton.onClickEvent.RemoveListener( StartButtonPress );
	}

	void SurveyButtonPress()
	{
		// Every response button in every group calls this, so which answer was chosen is not
		// recorded here, only that an answer was given.
		advanceQuestion = true;
	}

	void AddSurveyListeners()
	{
		responseButton.responseButton.onClickEvent.AddListener( SurveyButtonPress );

		for(int i = 0; i < responseButtonTwoResponse.Length; ++i)
		{
			responseButtonTwoResponse[i].responseButton.onClickEvent.AddListener( SurveyButtonPress );
		}

		for(int i = 0; i < responseButtonThreeResponse.Length; ++i)
		{
			responseButtonThreeResponse[i].responseButton.onClickEvent.AddListener( SurveyButtonPress );
		}

		for(int i = 0; i < responseButtonFourResponse.Length; ++i)
		{
			responseButtonFourResponse[i].responseButton.onClickEvent.AddListener( SurveyButtonPress );
		}

		for(int i = 0; i < responseButtonFiveResponse.Length; ++i)
		{
			responseButtonFiveResponse[i].responseButton.onClickEvent.AddListener( SurveyButtonPress );
		}
	}

	void RemoveSurveyListeners()
	{
		// Calls RemoveAllListeners on each response event instead of removing only
		// SurveyButtonPress, which is the only listener AddSurveyListeners adds.
		responseButton.responseButton.onClickEvent.RemoveAllListeners();

		for(int i = 0; i < responseButtonTwoResponse.Length; ++i)
		{
			responseButtonTwoResponse[i].responseButton.onClickEvent.RemoveAllListeners();
		}

		for(int i = 0; i < responseButtonThreeResponse.Length; ++i)
		{
			responseButtonThreeResponse[i].responseButton.onClickEvent.RemoveAllListeners();
		}

		for(int i = 0; i < responseButtonFourResponse.Length; ++i)
		{
			responseButtonFourResponse[i].responseButton.onClickEvent.RemoveAllListeners();
		}

		for(int i = 0; i < responseButtonFiveResponse.Length; ++i)
		{
			responseButtonFiveResponse[i].responseButton.onClickEvent.RemoveAllListeners();
		}
	}

	void TurnOffAllButtons()
	{
		responseButton.gameObject.SetActive(false);
		for(int i = 0; i < responseButtonTwoResponse.Length; ++i)
		{
			responseButtonTwoResponse[i].gameObject.SetActive(false);
			responseTwoButtons.SetActive(false);
		}

		for(int i = 0; i < responseButtonThreeResponse.Length; ++i)
		{
			responseButtonThreeResponse[i].gameObject.SetActive(false);
			responseThreeButtons.SetActive(false);
		}

		for(int i = 0; i < responseButtonFourResponse.Length; ++i)
		{
			responseButtonFourResponse[i].gameObject.SetActive(false);
			responseFourButtons.SetActive(false);
		}

		for(int i = 0; i < responseButtonFiveResponse.Length; ++i)
		{
			responseButtonFiveResponse[i].gameObject.SetActive(false);
			responseFiveButtons.SetActive(false);
		}
	}

	/// <summary>
	/// Word-wraps the question at questionLineLength characters per line. Each candidate is
	/// currentLine plus a space plus the word, so the first line gains a leading space, which the
	/// final Substring removes.
	/// </summary>
	public string SetQuestionText(string newResponse)
	{
		// Splits on single spaces only, so two spaces in a row give an empty word that still adds
		// a space. Example with questionLineLength 14 and "How do you feel today": the candidates
		// are " How" (4), " How do" (7) and " How do you" (11). Then " How do you feel" (16)
		// overflows, so " How do you" plus a newline is committed and "feel" starts the next line.
		// "feel today" (10) fits, and the result is "How do you", newline, "feel today".
		string[] strArray = newResponse.Split(' ');

		string newLine = string.Empty;
		string currentLine = string.Empty;

		foreach (string w in strArray)
		{
		    // append the current word to the currentLine string to know how long it is, but not commit...
		    string candidateLine = currentLine + " " + w;
		    // A word longer than the limit is never split and gets a line of its own. If it is the
		    // first word, newLine starts with a newline instead of a space, and the final
		    // Substring drops that newline.
		    if (candidateLine.Length > questionLineLength)
		    {
		        // meaning we need to start a new line, but don't lose the word, so store this word in it

		        // append what we currently have in the cache to the main output string, 
		        newLine = newLine + currentLine + "\n";
		        // and set the cache to be just the current word.
		        currentLine = w;
		    }
		    else
		    {
		        // the length will still be okay, continue adding to currentLine, but store this as the new currentLine, which we commit later.
		        currentLine = candidateLine;
		    }
		}

		// after the loop, just add what's left to the output string.
		newLine = newLine + currentLine;

		//	cut off the leading character.
		return newLine.Substring(1, newLine.Length - 1);
	}
}
