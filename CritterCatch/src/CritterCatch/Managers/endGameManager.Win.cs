using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using UnityEngine;

namespace CritterCatch.Managers{
	public partial class EndGameManager
	{
		/// <summary>
		/// Pauses the game, shows the win panel with stats, credits the coins collected, clears the
		/// equipped items and shows the stars earned.
		/// </summary>
		IEnumerator Win()
		{
			ClearBoard();

			RoundOver = true;

			SoundEvents.OnEndGame("Win");

			UnitySingleton<GameManager>.Instance.Pause();

			foreach (GameObject panel in UnitySingleton<PanelManager>.Instance.Panels.Where(t => t.name == "WinPanel"))
			{
				Activepanel = panel;
				Activepanel.SetActive(true);
			}

			// The stats text is the first child of the object tagged WinStatsPanel.
			DisplayStats = GameObject.FindWithTag("WinStatsPanel").transform.GetChild(0).GetComponent<TextMeshProUGUI>();

			DisplayStats.text =
				"Level: " + ObscuredPrefs.GetInt("SelectedLevel") +
				" - " + UnitySingleton<UIManager>.Instance.DifficultyToText(ObscuredPrefs.GetInt("SelectedDifficulty")) +
				"\nCritters in goal: " + TotalGoals +
				"\nMissed Critters: " + MissedPickups +
				"\nCoins Collected: " + Map.Goal.Instance.CoinCount +
				"\nScore: " + Score;

			Unibiller.CreditBalance("Coins", Map.Goal.Instance.CoinCount);

			UnitySingleton<ConsumableManager>.Instance.equippedArray = new int[3];
			ObscuredPrefs.SetInt("equippedItems0", 0);
			ObscuredPrefs.SetInt("equippedItems1", 0);
			ObscuredPrefs.SetInt("equippedItems2", 0);

			// The stars count real time, as the game is paused; the music fades back in after them.
			// They run on their own, so the round is saved while they still show.
			StartCoroutine(ActivateStars());
			yield break;
		}
	}
}
