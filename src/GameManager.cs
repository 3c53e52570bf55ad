/*
 * Runs a turn-based Unity game. A coroutine loop advances turns and fires start, end and trigger
 * events. Their subscribers tint the background, consume food, play random shots, bring in new
 * people and start inner dialogs. Food, refugees and happiness are integer counters shown in UI
 * texts, and most changes spawn a feedback pop-up under the matching counter. A token queue works
 * as a pause: while any GetToken is unmatched by ReleaseToken, the loop holds at its next wait
 * point. ConfirmEnd picks one of four tweened endings by who is in the group, and each ending
 * rolls credits and loads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
	public RectTransform canvas;

	public Dialog lawyer;
	public Dialog medic;
	public Dialog oldman;

	public Text credits;

	public GameObject child;
	public GameObject child2;

	[TextArea (4, 10)]
	public string[] creditsStrings;

	public Animator mainChar;

	/// <summary>
	/// Endings always close both index 0 and index 1, so the array needs at least two animators.
	/// </summary>
	public Animator[] gate; // sides

    public Sprite[] zeramentoSprites;

    public RectTransform muvuca;
    public AudioClip[] shootSounds;

    public string[] zeramentoContent;
    public Text zeramentoText;

    public Sprite terroristTorso;
    public Image flash;
    public Image zeramento;
    public GameObject dialogBox;

    public ParticleSystem[] shoots;

    // character
    public Dialog terrorist;
	public Dialog politc;
	public Dialog photographer;

	public State state;

	/// <summary>
	/// Only the count matters, because the enqueued value is never read; GameLoop waits for it to
	/// reach zero at several points in each turn.
	/// </summary>
	Queue<int> queue;

	public List<Dialog> allDialogs;

	// 6 nao-genericos sao escolhidos

	public List<Dialog> allGenericDialog;
	public GameObject genericGo;

	/// <summary>
	/// Start fills this with six entries drawn from allDialogs plus every generic dialog;
	/// showPeople draws from it without replacement.
	/// </summary>
	public List<Dialog> chosenDialogs;

	bool ended;

	Tweener tween;

	public float turnDuration;

	public int numOfTurns;

	public float peoplePosition;

	public Image background;

	public Text foodText;
	public Text refugeesText;
	public Text happinessText;
	public int startingFood;
	public int startingRefugees;
	public int startingHappiness;

	public Animator stars;

	public Text feedbackText;
	Transform foodParent;
	Transform refugeesParent;
	Transform happinessParent;

	[HideInInspector] public int currentFood;
	int currentRefugees;

	int _currentHappiness;
	/// <summary>
	/// Every assignment whose result is zero or less calls Lose, including the initial one in Awake
	/// and each += from ChangeResources, EatFood and KillHussain.
	/// </summary>
	int currentHappiness
	{
		get
		{
			return _currentHappiness;
		}
		set
		{
			_currentHappiness = value;

			if (_currentHappiness <= 0)
			{
				Lose();
			}
		}
	}

	public List<Person> persons;
	public List<Dialog> personsDialog;

	public Dialog[] innerDialogs;
	public Dialog[] tutorialInnerDialogs;

	public event TurnEvent onTurnStart;
	public event TurnEvent onTurnEnd;
	public event TriggerEvent onTurnTriggerEnd;

	/// <summary>
	/// Cycles through 0 to 2*numOfTurns-1, one full day-night cycle, but the loop starts it at 1.
	/// </summary>
	int currentTurn = 1;

	int peopleLeft = 10;

	/// <summary>
	/// Chance per turn end that an inner dialog is queued for the following turn end: 1 during the
	/// tutorial, then 0.2.
	/// </summary>
	float percentage = 1;

	bool tutorial = true;
	int turnsLeft = 3;

	/// <summary>
	/// Running index into innerDialogs, moved forward by a random offset each time.
	/// </summary>
	int previous = 0;

	[Header("Colors")]

	public Color morning;
	public Color noon;
	public Color endOfAfternoon;
	public Color midnight;

	public Button[] endGameButtons;
	public Text endGameText;

	DialogManager dialogManager;

    AudioController audioController;

	/// <summary>
	/// Subscription order sets the order inside each turn start: ChangeColor, After2Turns, EatFood,
	/// Shoot. Counter parents are cached so feedback pop-ups can be spawned next to their texts.
	/// </summary>
	void Awake ()
	{
		foodParent = foodText.rectTransform.parent;
		refugeesParent = refugeesText.rectTransform.parent;
		happinessParent = happinessText.rectTransform.parent;

		queue = new Queue<int> ();

		persons = new List<Person> ();

		currentFood = startingFood;
		currentRefugees = startingRefugees;
		currentHappiness = startingHappiness;

		onTurnStart += ChangeColor;
		onTurnEnd += StopColor;

		onTurnStart += After2Turns;
		onTurnEnd += InnerTalk;
		onTurnStart += EatFood;
        onTurnStart += Shoot;

		StartCoroutine (GameLoop ());

		UpdateResources ();
	}

    /// <summary>
    /// Half of turn starts pick a random particle system and a random clip, and play the clip
    /// through that particle object's AudioSource.
    /// </summary>
    void Shoot()
    {
        if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
        {
            var idx = UnityEngine.Random.Range(0, shoots.Length);

            shoots[idx].Play();
            audioController.PlaySfx(shoots[idx].GetComponent<AudioSource>(), shootSounds[UnityEngine.Random.Range(0, shootSounds.Length)]);
        }
    }

	/// <summary>
	/// Checks run in a fixed priority: terrorist first, then photographer, then politc, else the
	/// default. Only the first match plays.
	/// </summary>
	public void ConfirmEnd ()
	{
		
		foreach (var item in personsDialog) {
			item.GetComponent <Animator>().SetTrigger ("stay");	
		}

		if (HasPerson (terrorist.person))
		{
			// finalzinho do assassino
			TerroristEnding();
		}
		else if (HasPerson (photographer.person))
		{
			// finalzinho do rep
			ReporterEnding();
		}
		else if (HasPerson (politc.person))
		{
			// finalzinho do msr comunista
			PoliticEnding();
		}
		else
		{
			// finalzinho sem comissoes
			DefaultEnding ();
		}
	}

	void PoliticEnding ()
	{
		StartCoroutine(politicEnding());
	}

	/// <summary>
	/// Walks at 300 units per second; for example, from x = 400 the move to 1600 takes 4 s. The
	/// OnUpdate check fires once, when x falls between -30 and -10.
	/// </summary>
	IEnumerator politicEnding()
	{
		var rt = politc.GetComponent<RectTransform>();
		rt.GetComponent<Animator>().SetTrigger ("walk");

		mainChar.transform.SetSiblingIndex(0);

		yield return rt.DOLocalMoveX(1600f, (1600 - rt.localPosition.x)/300f).SetEase(Ease.Linear).OnUpdate(() => {
			if (!politicOnce)
			{
				if (Mathf.Abs(rt.localPosition.x + 20f) < 10f)
				{
					politicOnce = true;

					mainChar.SetTrigger("sad");
					child2.SetActive (true);

					// A tween with an empty setter serves only as a timer; its OnComplete runs
					// after the given seconds.
					DOTween.To(x => {}, 0, 1, 1.5f).OnComplete(() =>
					{
						zeramento.sprite = zeramentoSprites[2];
                        zeramentoText.text = zeramentoContent[2];
                        
						DOTween.To(x => {}, 0, 1, 0.5f).OnComplete(() =>
						{
							gate[0].SetTrigger("close");
    						gate[1].SetTrigger("close");

							zeramento.DOFade(1, 5f).OnComplete(() =>
							{
								zeramento.DOColor(Color.gray, 7f).OnComplete(() =>
								{
									zeramentoText.rectTransform.DOLocalMoveY(720f, 30f).SetEase(Ease.Linear).OnComplete(() =>
									{
										flash.DOFade(1f, 5).OnComplete(() =>
										{
											StartCoroutine(RollCredits());
										});
									});
								});
							});
						});
					});
				}
			}
		});
	}

	void DefaultEnding ()
	{
		StartCoroutine(defaultEnding());
	}

	IEnumerator defaultEnding ()
	{
		// The group moves at 300 units per second, so the duration scales with the distance left
		// to 1200.
		yield return muvuca.DOLocalMoveX(1200f, (1200 - muvuca.localPosition.x)/300f).SetEase(Ease.Linear).OnUpdate(() => {
			if (!once)
			{
				// The first frame at or past 70 catches the group passing the main character. The
				// once flag keeps it from firing again.
				if (muvuca.localPosition.x >= 70f)
				{
					once = true;

					// Parenting the main character to the group makes it travel with them; sibling
					// index 0 draws it behind the others.
					mainChar.transform.SetParent (muvuca);
					mainChar.transform.SetSiblingIndex (0);

					child.SetActive(true);

					mainChar.GetComponent<RectTransform>().rotation = new Quaternion (0, 180, 0, 0);

					mainChar.SetTrigger("sad");

					DOTween.To(x => {}, 0, 1, 2f).OnComplete(() =>
					{
						zeramento.sprite = zeramentoSprites[3];
                        zeramentoText.text = zeramentoContent[3];

						zeramento.DOFade(1, 5f).OnComplete(() =>
						{
							zeramento.DOColor(Color.gray, 7f).OnComplete(() =>
							{
								zeramentoText.rectTransform.DOLocalMoveY(720f, 30f).SetEase(Ease.Linear).OnComplete(() =>
								{
									flash.DOFade(1f, 5).OnComplete(() =>
									{
										StartCoroutine(RollCredits());
									});
								});
							});
						});
					});
				}
			}
		}).WaitForCompletion();
	}

	void ReporterEnding ()
	{
		StartCoroutine(reporterEnding());
	}

	/// <summary>
	/// Unlike the other endings, each step here waits for the previous one to complete.
	/// </summary>
	IEnumerator reporterEnding ()
	{
		mainChar.SetTrigger("stay");

		var rt = photographer.GetComponent<RectTransform>();
		rt.GetComponent<Animator>().SetTrigger ("walk");
		rt.GetComponent<Animator>().speed = 1.2f;

		// Kills any running tweens on this transform first, so the new move is not run alongside
		// an earlier one.
		rt.DOKill();

		yield return rt.DOLocalMoveX(400f, (420 - rt.localPosition.x)/240f).SetEase(Ease.Linear).WaitForCompletion();

		rt.GetComponent<Animator>().SetTrigger ("stay");

		yield return new WaitForSeconds (2f);

		rt.rotation = new Quaternion (0, 180, 0, 0);

		yield return new WaitForSeconds (2f);

		rt.rotation = new Quaternion (0, 0, 0, 0);

		rt.GetComponent<Animator>().SetTrigger ("walk");
		rt.GetComponent<Animator>().speed = 1f;

		// The second walk is slower, at 180 units per second.
		yield return rt.DOLocalMoveX(800f, (800 - rt.localPosition.x)/180f).SetEase(Ease.Linear).WaitForCompletion();
		// tchau tchau

		yield return new WaitForSeconds (0.5f);

		gate[0].SetTrigger("close");
		gate[1].SetTrigger("close");

		zeramento.sprite = zeramentoSprites[1];

		mainChar.SetTrigger("sadChild");

		yield return new WaitForSeconds (3f);

		// The text is set only after the image has faded in.
		yield return zeramento.DOFade(1, 5f).WaitForCompletion();
        zeramentoText.text = zeramentoContent[1];

		yield return zeramento.DOColor(Color.gray, 7f).WaitForCompletion();

		yield return zeramentoText.rectTransform.DOLocalMoveY(720f, 30f).SetEase(Ease.Linear).WaitForCompletion();

		yield return flash.DOFade(1f, 5).WaitForCompletion();

		StartCoroutine(RollCredits());
	}

	void TerroristEnding ()
	{
		StartCoroutine(terroristEnding());
	}

	/// <summary>
	/// The walk is not awaited. The two waits are fractions of the remaining distance, each read
	/// from the current position. From x = 0: the walk takes 1.75 s, the first wait is about 0.875
	/// s, and by then x is near 210, so the second wait is about 0.22 s.
	/// </summary>
	IEnumerator terroristEnding ()
	{
		var parts = terrorist.GetComponentsInChildren<Image>();
		// Index 2 is the third Image in GetComponentsInChildren order, which begins with the
		// terrorist object itself if it has an Image.
		parts[2].sprite = terroristTorso;

		var rt = terrorist.GetComponent<RectTransform>();
		rt.GetComponent<Animator>().SetTrigger ("walk");
		rt.GetComponent<Animator>().speed = 1.2f;

		rt.DOKill();
		
		rt.DOLocalMoveX(420f, (420 - rt.localPosition.x)/240f).SetEase(Ease.Linear).OnComplete(() => {
			rt.GetComponent<Animator>().SetTrigger ("stay");
		});

		yield return new WaitForSeconds ((420 - rt.localPosition.x)/240f*0.5f);

		mainChar.SetTrigger("sadChild");

		yield return new WaitForSeconds ((420-rt.localPosition.x)/240f*0.25f);

		// The flash covers the screen at full opacity while the ending image is swapped in beneath
		// it, then fades out to reveal it.
		flash.DOFade(1, 1.5f).OnComplete(() =>
		{
			dialogBox.SetActive (false);

			zeramento.sprite = zeramentoSprites[0];
			zeramento.color = Color.white;

			flash.DOFade(0, 5f).OnComplete(() =>
			{
				zeramento.DOColor(Color.gray, 7f).OnComplete(() =>
				{
					zeramentoText.text = zeramentoContent[0];

					zeramentoText.rectTransform.DOLocalMoveY(720f, 30f).SetEase(Ease.Linear).OnComplete(() =>
					{
						flash.DOFade(1f, 5).OnComplete(() =>
						{
							StartCoroutine(RollCredits());
						});
					});
				});
			});
		});
	}

	/// <summary>
	/// Each string fades in for 5 s and out for 5 s, so each one takes 10 s.
	/// </summary>
	IEnumerator RollCredits ()
	{
		foreach (var item in creditsStrings)
		{
			credits.text = item;

			yield return credits.DOFade(1, 5).WaitForCompletion();
			
			yield return credits.DOFade(0, 5).WaitForCompletion();
		}

		LoadingScreenManager.LoadScene (0);
	}

	bool politicOnce;

	bool once;

	/// <summary>
	/// Takes a token and clears all three events; the loop then stops at its next wait, and any
	/// later turns fire nothing because of the null checks.
	/// </summary>
	void EndGame ()
	{
		UnityEngine.Object.FindObjectOfType<AudioController>().PlayMusic(MusicType.Menu);
		GetToken ();
		UnityEngine.Object.FindObjectOfType<ParallaxController>().canEnd = true;

		onTurnStart = null;
		onTurnEnd = null;
		onTurnTriggerEnd = null;
	}

	/// <summary>
	/// With turnsLeft starting at 3, the first three turn starts only count down, and the fourth
	/// ends the tutorial. Because delegate invocation uses a snapshot, the ShowPeople added here
	/// first runs on the next turn.
	/// </summary>
	void After2Turns ()
	{
		if (turnsLeft <= 0)
		{
			percentage = 0.2f;
			tutorial = false;

			onTurnStart -= After2Turns;
			onTurnStart += ShowPeople;
		}

		turnsLeft--;
	}

    public void MainMenu ()
    {
        LoadingScreenManager.LoadScene(0);
    }

    public void Exit()
    {
        Application.Quit();
    }

	/// <summary>
	/// Fading an already clear flash to 0 acts as a 1.5 s delay. After timeScale is set to 0,
	/// SetUpdate(true) makes the later tweens run on unscaled time so they still play.
	/// </summary>
	void Lose ()
	{
        flash.color = Color.clear;

        flash.DOFade(0f, 1.5f).OnComplete (() => {

            Time.timeScale = 0;

            flash.DOFade(1f, 3f).SetUpdate (true).OnComplete (() => {

                endGameText.DOFade(1f, 3f).SetUpdate (true).OnComplete(() => {

                    foreach (var item in endGameButtons)
                    {
                        item.gameObject.SetActive (true);
                    }

                }).SetEase (Ease.Linear);

            });

        });
	}

	/// <summary>
	/// Six distinct dialogs are chosen by removing each pick from allDialogs, so the list needs at
	/// least six entries and is left shorter.
	/// </summary>
	void Start ()
	{
        audioController = FindObjectOfType<AudioController>();
		audioController.PlayMusic (MusicType.Level);

		dialogManager = FindObjectOfType<DialogManager> ();

		allGenericDialog = genericGo.GetComponentsInChildren <Dialog>().ToList();

		for (int i = 0; i < 6; i++)
		{
			var value = UnityEngine.Random.Range(0, allDialogs.Count);

			chosenDialogs.Add(allDialogs[value]);

			print(allDialogs[value].name);

			allDialogs.RemoveAt(value);
		}

		foreach (var item in allGenericDialog)
		{
			chosenDialogs.Add (item);
		}
	}

	/// <summary>
	/// StartInnerTalk is added during onTurnEnd's own invocation, so it runs at the next turn end,
	/// not this one.
	/// </summary>
	void InnerTalk ()
	{
		var rand = UnityEngine.Random.Range(0f, 1f);

		if (rand < percentage)
		{
			onTurnEnd += StartInnerTalk;
		}
	}

	/// <summary>
	/// Removes itself so it runs once per subscription. The token it takes is released right here
	/// only after both tutorial dialogs have played. Outside the tutorial, the index moves by a
	/// random offset modulo the length: with 5 dialogs, previous 3 and offset 4, it becomes 2.
	/// </summary>
	void StartInnerTalk ()
	{
		onTurnEnd -= StartInnerTalk;

		GetToken ();

		if (tutorial)
		{
			if (tutorialIndex >= 2) {
				ReleaseToken();
				return;
			}

			dialogManager.StartInnerDialog (tutorialInnerDialogs[tutorialIndex++]);
		}
		else
		{
			var value = UnityEngine.Random.Range(0, innerDialogs.Length);

			previous += value;
			previous %= innerDialogs.Length;

			dialogManager.StartInnerDialog (innerDialogs[previous]);	
		}
	}

	int tutorialIndex;

	public void UpdateResources ()
	{
		foodText.text = currentFood.ToString();
		refugeesText.text = currentRefugees.ToString();
		happinessText.text = currentHappiness.ToString();
	}

	/// <summary>
	/// Counts the subscribers on onTurnTriggerEnd; that is one per person added through AddPerson
	/// and not yet removed.
	/// </summary>
	public int InvocationLength ()
	{
		return onTurnTriggerEnd.GetInvocationList ().Length;
	}

	/// <summary>
	/// If food goes negative, twice the shortfall is taken from happiness and food is clamped to 0.
	/// For example, with 3 food and food = -5, food becomes -2, happiness drops by 4, the pop-up
	/// shows -2, and food is set to 0.
	/// </summary>
	public void ChangeResources (int food, int refugees, int happiness, bool trigger = false)
	{
		currentFood += food;
		if (currentFood >= 0)
		{
			var ft = Instantiate(feedbackText, foodParent).GetComponent<FeedbackText> ();
			ft.value = food;
		}
		else
		{
			currentHappiness += currentFood * 2;
			var ft = Instantiate(feedbackText, happinessParent).GetComponent<FeedbackText> ();
			ft.value = currentFood;
			currentFood = 0;
		}
		if (!trigger)
		{
			var ft = Instantiate(feedbackText, refugeesParent).GetComponent<FeedbackText> ();
			ft.value = refugees;
			currentRefugees += refugees;
		}
		else
		{
			// The lawyer leaves in addition to this count, so the cap is persons.Count - 1. With 5
			// persons and refugees = 10, the cap is 4: the lawyer plus 4 random people leave, and
			// the list is emptied.
			refugees = Mathf.Min (refugees, persons.Count - 1);
			currentRefugees -= refugees;
			var ft = Instantiate(feedbackText, refugeesParent).GetComponent<FeedbackText> ();
			ft.value = -refugees;

			var lawyerIndex = personsDialog.IndexOf(lawyer);

			List<Dialog> toBeRemoved = new List<Dialog> ();
			toBeRemoved.Add (personsDialog[lawyerIndex]);
			personsDialog.Remove (personsDialog[lawyerIndex]);
			// persons and personsDialog are parallel lists, so every removal takes the same index
			// from both and unsubscribes that person's Trigger.
			onTurnTriggerEnd -= persons[lawyerIndex].Trigger;
			persons.Remove (persons[lawyerIndex]);

			for (int i = 0; i < refugees; i++)
			{
				var rmv = UnityEngine.Random.Range(0, persons.Count);

				toBeRemoved.Add (personsDialog[rmv]);

				onTurnTriggerEnd -= persons[rmv].Trigger;

				persons.RemoveAt (rmv);
				personsDialog.RemoveAt (rmv);
			}

			DialogManager dm = FindObjectOfType<DialogManager> ();

			foreach (var item in toBeRemoved)
			{
				var rect = item.GetComponent <RectTransform> ();

				foreach (var img in rect.GetComponentsInChildren <Image>())
				{
					img.DOColor (Color.gray, 1f);
				}

				rect.DOKill();

				// People who leave are tinted gray and walk at 60 units per second to
				// leavePartyPosition.
				rect.DOLocalMoveX (dm.leavePartyPosition, (rect.localPosition.x - dm.leavePartyPosition)/60f).SetEase(Ease.Linear);
			}
		}
		currentHappiness += happiness;
		var ft2 = Instantiate(feedbackText, happinessParent).GetComponent<FeedbackText> ();
		ft2.value = happiness;
	}

	/// <summary>
	/// Each call must be matched by one ReleaseToken, or GameLoop stays paused.
	/// </summary>
	public void GetToken ()
	{
		queue.Enqueue (0);
	}

	public void ShowPeople ()
	{
		var rand = UnityEngine.Random.Range(0f, 1f);

		if (rand < 0.40f)
		{
			StartCoroutine (showPeople ());
		}
	}

	/// <summary>
	/// Removes the old man the same way as a leaving person, then applies fixed changes of -1 to
	/// refugees and -2 to happiness.
	/// </summary>
	public void KillHussain ()
	{
		personsDialog.Remove (oldman);
		persons.Remove (oldman.person);

		onTurnTriggerEnd -= oldman.person.Trigger;

		DialogManager dm = FindObjectOfType<DialogManager> ();

		var rect = oldman.GetComponent <RectTransform> ();

		foreach (var img in rect.GetComponentsInChildren <Image>())
		{
			img.DOColor (Color.gray, 1f);
		}



		var ft = Instantiate(feedbackText, refugeesParent).GetComponent<FeedbackText> ();
		ft.value = -1;

		currentRefugees += -1;


		var ft2 = Instantiate(feedbackText, happinessParent).GetComponent<FeedbackText> ();
		ft2.value = -2;

		currentHappiness += -2;


		oldman.GetComponent<Animator>().SetTrigger ("stay");

		rect.DOKill();

		rect.DOLocalMoveX (dm.leavePartyPosition, (rect.localPosition.x - dm.leavePartyPosition)/60f).SetEase(Ease.Linear);
	}

	/// <summary>
	/// The token is held from the 10 s approach onward, pausing turns while the dialog runs. Once
	/// the pool is empty, ShowPeople unsubscribes itself.
	/// </summary>
	IEnumerator showPeople ()
	{
		if (chosenDialogs.Count != 0)
		{
			GetToken ();

			var idx = UnityEngine.Random.Range(0, chosenDialogs.Count);

			var dialog = chosenDialogs[idx];

			chosenDialogs.Remove (dialog);

			yield return dialog.GetComponent<RectTransform>().DOLocalMoveX (peoplePosition, 10f).SetEase(Ease.Linear).WaitForCompletion();

			FindObjectOfType<ParallaxController>().Stop ();
			dialog.StartDialog ();
		}
		else
		{
			onTurnStart -= ShowPeople;
		}
	}

	/// <summary>
	/// The end sequence starts on the tenth call.
	/// </summary>
	public void RemoveToEnd ()
	{
		peopleLeft--;

		if (peopleLeft <= 0)
		{
			EndGame ();
		}
	}

	/// <summary>
	/// Food is charged when currentTurn is a multiple of numOfTurns, at a cost of persons.Count +
	/// 2. For example, with 3 food and 4 persons, the cost is 6 and food reaches -3. The food
	/// pop-up shows -3 (what was actually eaten), happiness drops by 3, and food is clamped to 0.
	/// </summary>
	void EatFood ()
	{
		if (currentTurn % numOfTurns == 0)
		{
			currentFood -= persons.Count + 2;

			if (currentFood < 0)
			{
				currentHappiness += currentFood;

				var ft = Instantiate(feedbackText, foodParent).GetComponent<FeedbackText> ();
				ft.value = -(persons.Count + 2 + currentFood);

				var ft2 = Instantiate(feedbackText, happinessParent).GetComponent<FeedbackText> ();
				ft2.value = currentFood;
			}
			else 
			{
				var ft = Instantiate(feedbackText, foodParent).GetComponent<FeedbackText> ();
				ft.value = -(persons.Count + 2);
			}

			currentFood = Mathf.Max (0, currentFood);
		}

		UpdateResources ();
	}

	/// <summary>
	/// Four key turns start a new color tween. On other turns, the paused tween resumes. StopColor
	/// pauses it at each turn end, so it advances only during the first half of each turn. That
	/// makes the tween length (numOfTurns/2)*turnDuration/2 match numOfTurns/2 turns: with 10 turns
	/// of 4 s, that is 10 s.
	/// </summary>
	public void ChangeColor ()
	{
		if (currentTurn == 0)
		{
			print ("noon");
			tween = background.DOColor (noon, numOfTurns/2*turnDuration/2f);
		}
		else if (currentTurn == numOfTurns/2)
		{
			tween = background.DOColor (endOfAfternoon, numOfTurns/2*turnDuration/2f);
			print ("afternoon");
			stars.SetTrigger ("night");
		}
		else if (currentTurn == numOfTurns)
		{
			print ("midnight");
			tween = background.DOColor (midnight, numOfTurns/2*turnDuration/2f);
		}
		else if (currentTurn == numOfTurns*3/2)
		{
			print ("morning");
			tween = background.DOColor (morning, numOfTurns/2*turnDuration/2f);
			stars.SetTrigger ("day");
		}
		else
		{
			tween.Play ();
		}
	}

	public void StopColor ()
	{
		tween.Pause ();
	}

	/// <summary>
	/// Each turn runs in this order: start event, half the duration, token wait, end event, token
	/// wait, trigger event with the current counters, the other half, token wait, then advance.
	/// </summary>
	IEnumerator GameLoop ()
	{
		currentTurn = 1;

		yield return new WaitUntil (() => {return queue.Count == 0;});

		while (!ended)
		{
			print (currentTurn);

			if (onTurnStart != null)
			{
				onTurnStart ();
			}

			yield return new WaitForSeconds (turnDuration/2);

			yield return new WaitUntil (() => {return queue.Count == 0;});

			if (onTurnEnd != null)
			{
				onTurnEnd ();
			}

			yield return new WaitUntil (() => {return queue.Count == 0;});

			if (onTurnTriggerEnd != null)
			{
				onTurnTriggerEnd (currentFood, currentHappiness, currentRefugees);
			}

			yield return new WaitForSeconds (turnDuration/2);

			yield return new WaitUntil (() => {return queue.Count == 0;});

			// With numOfTurns = 10, turn 19 wraps to 0.
			currentTurn = (currentTurn + 1) % (2 * numOfTurns);
		}
	}

	public enum State
	{
		Walking,
		Stopped
	}

	public bool HasPerson (Person person)
	{
		return persons.Contains (person);
	}

	public void ReleaseToken ()
	{
		// Dequeue throws InvalidOperationException on an empty queue, so each call must follow a
		// GetToken.
		queue.Dequeue ();
	}

	/// <summary>
	/// Adds to both parallel lists at the same index, which the removals in ChangeResources rely
	/// on.
	/// </summary>
	public void AddPerson (Person person, Dialog dialog)
	{
		onTurnTriggerEnd += person.Trigger;
		persons.Add (person);
		personsDialog.Add (dialog);
	}
}
