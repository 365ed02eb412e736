/*
 * Ends a round and works out its results. CheckForWin refunds consumables, calls CalcStats to fill
 * the goal count, score and stars, then runs Win or Lose and saves. Lose silences the music
 * through ClearBoard, pauses the game, shows the lose panel with a stats summary and credits the
 * round's coins. ActivateStars reveals the earned stars one by one on real-time delays, reading
 * the _stars value that CalcStats must already have set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Map;
using CritterCatch.Managers;
using CritterCatch.Player;
using JetBrains.Annotations;
using Spellbook.Cloud.Library;
using TMPro;
using UnityEngine;

namespace CritterCatch.Managers{
	using Goal = CritterCatch.Map.Goal;
	public partial class EndGameManager : UnitySingleton<EndGameManager>
	{

        private GameObject _difficultyStar1, _difficultyStar2, _difficultyStar3;

        public GameObject Activepanel;

		public TextMeshProUGUI DisplayStats;

		public Dictionary<string, List<object>> LevelStats;

		public ObscuredBool RoundOver = false;

		public enum Stars
		{
			Zero,
			One,
			Two,
			Three
		}

        /// <summary>
        /// Plain number mirroring StarsEarned; ActivateStars compares it against 1, 2 and 3.
        /// </summary>
        private ObscuredInt _stars;

        public Stars StarsEarned;

		public ObscuredString StatsText;
		public ObscuredString StarsText;


		public ObscuredInt TotalGoals,
			TotalObjects,
			MissedPickups,
			GoalPercent,
			Score;

        [UsedImplicitly]
		private void Start(){
            // Removing before adding keeps exactly one subscription of this static handler even if
            // Start runs again.
            SoundEvents.EndGameAudio -= CCAudioListener;
            SoundEvents.EndGameAudio += CCAudioListener;
        }

		private static void CCAudioListener(string msg)
		{
		    UnitySingleton<AudioManager>.Instance.PlayAudio(msg);
		}

        public IEnumerator CheckForWin()
		{
            UnitySingleton<ConsumableManager>.Instance.RefundUnusedConsumables();

            CalcStats();

		    // Ten goals always wins whatever the remaining health, so the health check below only
		    // decides rounds with fewer than ten goals.
		    if (TotalGoals >= 10)
		    {
		        yield return StartCoroutine(Win());
		    }
		    else if (TotalGoals < 10 && UnitySingleton<PlayerHealth>.Instance.playerHealth > 0)
		    {
		        Lose("You didn't collect enough critters!");

                // Yields frames until Lose sets _isLoseDone at its end, before the save below
                // runs.
                while (!_isLoseDone)
                {
                    yield return null;
                }
		    }
            else if (UnitySingleton<PlayerHealth>.Instance.playerHealth <= 0)
            {
                Lose("You ran out of lives!");
                while (!_isLoseDone)
                {
                    yield return null;
                }
            }

		    var leaderboard = (ObscuredPrefs.GetInt("SelectedLevel").ToString() + ObscuredPrefs.GetInt("SelectedDifficulty"));

            ObscuredPrefs.SetBool("displayLeaderboards", true);

            UnitySingleton<SaveManager>.Instance.SaveEndGame();

		}

		[UsedImplicitly]
		private IEnumerator ActivateStars()
        {

            // GameObject.Find only returns active objects, so these star images must be active
            // when this runs; all three are then hidden before any are revealed.
            _difficultyStar1 = GameObject.Find("StarOn1").gameObject;
            _difficultyStar2 = GameObject.Find("StarOn2").gameObject;
            _difficultyStar3 = GameObject.Find("StarOn3").gameObject;
            _difficultyStar1.SetActive(false);
            _difficultyStar2.SetActive(false);
            _difficultyStar3.SetActive(false);

            if ((int) _stars >= 1)
            {
                // Each star appears after another 0.75 s, so three stars take 2.25 s before the
                // final 3.5 s wait.
                yield return StartCoroutine(WaitForRealSeconds(0.75f));
                SoundEvents.OnEndGame("Star1");
                _difficultyStar1.SetActive(true);
            }
            if ((int)_stars >= 2)
            {
                yield return StartCoroutine(WaitForRealSeconds(0.75f));
                SoundEvents.OnEndGame("Star2");
                _difficultyStar2.SetActive(true);
            }
            if ((int)_stars >= 3)
            {
                yield return StartCoroutine(WaitForRealSeconds(0.75f));
                SoundEvents.OnEndGame("Star3");
                _difficultyStar3.SetActive(true);
            }
            yield return StartCoroutine(WaitForRealSeconds(3.5f));

            // Steps the music volume up toward half the music setting within one frame; a setting
            // of 0.8 runs i from 0 to 39, then the line below sets exactly 0.4.
            for (int i = 0; i < ((UnitySingleton<AudioManager>.Instance._musicVolume  / 2f) * 100f); i++)
            {
                GameObject.Find("BGM").GetComponent<AudioSource>().volume = i / 100f;
            }
            GameObject.Find("BGM").GetComponent<AudioSource>().volume = UnitySingleton<AudioManager>.Instance._musicVolume / 2f;

        }

	    /// <summary>
	    /// Counts real time since startup instead of scaled game time, so the delay still passes
	    /// when Time.timeScale is reduced.
	    /// </summary>
	    static IEnumerator WaitForRealSeconds( float delay )
	    {
	        float start = Time.realtimeSinceStartup;
	        while (Time.realtimeSinceStartup < (start + delay))
	        {
	            yield return null;
	        }
	    }

	    /// <summary>
	    /// Cleared at the start of Lose and set at its end; CheckForWin waits on it.
	    /// </summary>
	    bool _isLoseDone;

	    void Lose(string reason)
		{
		    _isLoseDone = false;

			ClearBoard();

			RoundOver = true;


			SoundEvents.OnEndGame("Lose");

            UnitySingleton<GameManager>.Instance.Pause();

            var panels = UnitySingleton<PanelManager>.Instance.Panels;
		    // Every panel named LosePanel is shown; if several match, Activepanel ends on the last
		    // one.
		    foreach (GameObject panel in panels.Where(t => t.name == "LosePanel"))
		    {
                Activepanel = panel.gameObject;
                Activepanel.SetActive(true);

		    }

		    // Looked up after the lose panel is shown; the text is the first child of the object
		    // tagged LoseStatsPanel.
		    var loseStatePanel = GameObject.FindWithTag("LoseStatsPanel").transform.GetChild(0);
		    DisplayStats = loseStatePanel.GetComponent<TextMeshProUGUI>();

            DisplayStats.text = reason;

			DisplayStats.text +=
				"\nLevel: " + ObscuredPrefs.GetInt("SelectedLevel") + 
                " - " + UnitySingleton<UIManager>.Instance.DifficultyToText(ObscuredPrefs.GetInt("SelectedDifficulty")) + 
				"\nCritters in goal: " + TotalGoals +
				"\nMissed Critters: " + MissedPickups +
				"\nCoins Collected: " + UnitySingleton<Goal>.Instance.CoinCount;



		    Unibiller.CreditBalance("Coins", UnitySingleton<Goal>.Instance.CoinCount);

            // Empties all three equipped consumable slots, both in memory and in the saved
            // preferences.
            UnitySingleton<ConsumableManager>.Instance.equippedArray = new int[3];
		    ObscuredPrefs.SetInt("equippedItems0",0);
            ObscuredPrefs.SetInt("equippedItems1", 0);
            ObscuredPrefs.SetInt("equippedItems2", 0);

            for (int i = 0; i < UnitySingleton<AudioManager>.Instance._musicVolume / 2f * 100f; i++)
            {
                GameObject.Find("BGM").GetComponent<AudioSource>().volume = i / 100f;
            }
            GameObject.Find("BGM").GetComponent<AudioSource>().volume = UnitySingleton<AudioManager>.Instance._musicVolume / 2f;

            _isLoseDone = true;
        }

		public void ClearBoard()
		{
            // Steps the volume down in hundredths within one frame; from 0.5 that is 50, 49 and so
            // on to 0, then the line below forces exactly 0.
            for (float i = (GameObject.Find("BGM").GetComponent<AudioSource>().volume * 100); i >= 0; i--)
            {
                GameObject.Find("BGM").GetComponent<AudioSource>().volume = i / 100;
            }
            GameObject.Find("BGM").GetComponent<AudioSource>().volume = 0;
            

		    // Switches off all four consumable effect flags so none carries past the round.
		    UnitySingleton<ConsumableManager>.Instance.consumableSpeedActive = false;
            UnitySingleton<ConsumableManager>.Instance.consumableGravityActive = false;
            UnitySingleton<ConsumableManager>.Instance.consumableStunActive = false;
            UnitySingleton<ConsumableManager>.Instance.consumableTeleportActive = false;

            if (GameObject.FindGameObjectWithTag("Joystick") != null)
            {
                GameObject.FindGameObjectWithTag("Joystick").SetActive(false);
            }
        }

		public void CalcStats()
		{
			TotalGoals = UnitySingleton<Goal>.Instance.GoalCount;

			// Critters still tagged Pickup on the board count as missed.
			MissedPickups = GameObject.FindGameObjectsWithTag("Pickup").Length;

			TotalObjects = MissedPickups + TotalGoals;

			// Integer division truncates: 7 of 9 gives 77. With nothing in goal or left over the
			// percentage is 0.
			GoalPercent = TotalObjects == 0 ? 0 : TotalGoals * 100 / TotalObjects;

		    // Ten per remaining health point, two per critter in the goal, plus coins; health 3,
		    // 12 goals and 5 coins give 30 + 24 + 5 = 59.
		    Score = (UnitySingleton<PlayerHealth>.Instance.playerHealth * 10) + (2 * TotalGoals) + UnitySingleton<Goal>.Instance.CoinCount;
            ObscuredPrefs.SetInt("PlayerCurrentScore", Score);

            // The first pass picks stars from the overall result and whether the player was hit.
            // Example: 12 goals with 8 left over give GoalPercent 60, so this branch runs, and a
            // player who was hit with Score 59 gets Two.
            if (GoalPercent > 50 || TotalGoals >= 20 || Score > 60)
			{
				
				//use not hit to give all 3 stars

				if (!UnitySingleton<PlayerHealth>.Instance.playerHasBeenHit)
				{
					StarsEarned = Stars.Three;
					_stars = 3;
				}
				else
				{
					if (TotalGoals >= 15 || Score > 50)
					{
						StarsEarned = Stars.Two;
						_stars = 2;
					}
					else
					{
						if (TotalGoals > 10)
						{
							StarsEarned = Stars.One;
							_stars = 1;
						}
						else
						{
							StarsEarned = Stars.Zero;
							_stars = 0;
						}
					}
				}
			}
			else
			{
				if (!UnitySingleton<PlayerHealth>.Instance.playerHasBeenHit)
				{
					if (TotalGoals >= 15 || Score > 50)
					{
						StarsEarned = Stars.Two;
						_stars = 2;
					}
					else
					{
						if (TotalGoals > 10)
						{
							StarsEarned = Stars.One;
							_stars = 1;
						}
						else
						{
							StarsEarned = Stars.Zero;
							_stars = 0;
						}
					}
				}
				else
				{
					if (TotalGoals > 10)
					{
						StarsEarned = Stars.One;
						_stars = 1;
					}
					else
					{
						StarsEarned = Stars.Zero;
						_stars = 0;
					}
				}
			}

			// For difficulty values up to 10, this second pass overwrites the first result with
			// lower thresholds and ignores hits; the example above becomes Three because
			// GoalPercent 60 is over 50.
			if (ObscuredPrefs.GetInt("SelectedDifficulty") <= 10)
			{
				if (GoalPercent > 50 || TotalGoals >= 15 || Score > 60)
				{
					StarsEarned = Stars.Three;
					_stars = 3;
				}
				else
				{
					if (TotalGoals >= 10 || Score > 50)
					{
						StarsEarned = Stars.Two;
						_stars = 2;
					}
					else
					{
						if (TotalGoals > 7)
						{
							StarsEarned = Stars.One;
							_stars = 1;
						}
						else
						{
							StarsEarned = Stars.Zero;
							_stars = 0;
						}
					}
				}
			}

			
		}
    }
}
