/*
 * Plays the game's sound effects and short stingers by name, and keeps the effects and music
 * volume levels in ObscuredPrefs. Awake reads the two saved volumes first. Start then loads the
 * clips from Resources into fields. PlayAudio maps a message string to one of those fields and
 * plays it at the main camera's current position. The two setters write through to the stored
 * preferences, so the next Awake picks them up, and the music setter also adjusts the scene object
 * named BGM directly.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace CritterCatch.Managers {
	/// <summary>
	/// The required AudioSource is what PlayAudio sets to the effects volume and what the Button1
	/// case plays through with PlayOneShot; the other cases go through the temporary sources that
	/// AudioSource.PlayClipAtPoint creates.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class AudioManager : UnitySingleton<AudioManager> {
		///<summary>Main Camera position</summary>
		private Vector3 _mainCamera;

// @formatter:off
		// Game Sound FX
		public AudioClip AiStunned;
		/// <summary>
		/// Start overwrites each of these public clips except AiStunned and PlayerTeleportIn with a
		/// Resources load, so inspector assignments to the others do not survive past Start.
		/// </summary>
		public AudioClip AiSwing;
		public AudioClip ConsumableHeal;
		public AudioClip ConsumableGravity;
		public AudioClip ConsumableSpeed;
		public AudioClip ConsumableStun;
		public AudioClip ConsumableTime;
		public AudioClip PlayerDrop;
		public AudioClip AiHitPlayer;
		public AudioClip PlayerPickup;
		public AudioClip PlayerPickupCoin;
		public AudioClip PlayerScored;
		public AudioClip PlayerTeleportIn;
		public AudioClip PlayerTeleportOut;
		public AudioClip PlayerWin;
		public AudioClip PlayerLose;

		/// <summary>
		/// These clips are private, so in the shown code they are reachable only through the Star1,
		/// Star2, Star3 and Button1 messages of PlayAudio.
		/// </summary>
		private AudioClip _star1;
		private AudioClip _star2;
		private AudioClip _star3;
		private AudioClip _buttonPress1;

		/// <summary>
		/// There is one pickup field per critter name, but several resolve to the same asset in
		/// Start. For example, fox, hippo, leopard, panda, wolf and tiger all load
		/// Audio/Critters/Tiger Pickup. Giraffe, horse and zebra share Horse Pickup, and fish and
		/// octopus reuse the generic Audio/PlayerPickupAudio.
		/// </summary>
		private AudioClip catPickup;
		private AudioClip cowPickup;
		private AudioClip dogPickup;
		private AudioClip dragonflyPickup;
		private AudioClip duckPickup;
		private AudioClip eaglePickup;
		private AudioClip elephantPickup;
		private AudioClip fishPickup;
		private AudioClip flyPickup;
		private AudioClip foxPickup;
		private AudioClip frogPickup;
		private AudioClip giraffePickup;
		private AudioClip henPickup;
		private AudioClip hippoPickup;
		private AudioClip horsePickup;
		private AudioClip ladybugPickup;
		private AudioClip leopardPickup;
		private AudioClip monkeyPickup;
		private AudioClip mousePickup;
		private AudioClip octopusPickup;
		private AudioClip owlPickup;
		private AudioClip pandaPickup;
		private AudioClip pigPickup;
		private AudioClip quailPickup;
		private AudioClip rabbitPickup;
		private AudioClip sharkPickup;
		private AudioClip sheepPickup;
		private AudioClip spiderPickup;
		private AudioClip tigerPickup;
		private AudioClip whalePickup;
		private AudioClip wolfPickup;
		private AudioClip zebraPickup;

		/// <summary>
		/// Drop clips follow the same sharing pattern, with fly joining dragonfly and ladybug on
		/// Audio/Critters/Bee Drop and octopus loading Audio/Critters/Fish Drop.
		/// </summary>
		private AudioClip catDrop;
		private AudioClip cowDrop;
		private AudioClip dogDrop;
		private AudioClip dragonflyDrop;
		private AudioClip duckDrop;
		private AudioClip eagleDrop;
		private AudioClip elephantDrop;
		private AudioClip fishDrop;
		private AudioClip flyDrop;
		private AudioClip foxDrop;
		private AudioClip frogDrop;
		private AudioClip giraffeDrop;
		private AudioClip henDrop;
		private AudioClip hippoDrop;
		private AudioClip horseDrop;
		private AudioClip ladybugDrop;
		private AudioClip leopardDrop;
		private AudioClip monkeyDrop;
		private AudioClip mouseDrop;
		private AudioClip octopusDrop;
		private AudioClip owlDrop;
		private AudioClip pandaDrop;
		private AudioClip pigDrop;
		private AudioClip quailDrop;
		private AudioClip rabbitDrop;
		private AudioClip sharkDrop;
		private AudioClip sheepDrop;
		private AudioClip spiderDrop;
		private AudioClip tigerDrop;
		private AudioClip whaleDrop;
		private AudioClip wolfDrop;
		private AudioClip zebraDrop;
		// @formatter:on

		// Music
		public AudioClip SteelDrumA;
		/// <summary>
		/// Although listed under music, the steel drum clips are played with the effects volume
		/// when requested through PlayAudio.
		/// </summary>
		public AudioClip SteelDrumB;
		public AudioClip SteelDrumC;
		public AudioClip SteelDrumD;
		public AudioClip SteelDrumE;
		public AudioClip SteelDrumF;
		public AudioClip SteelDrumG;

		/// <summary>
		/// Fetched in Awake and fetched again on every PlayAudio call, so it refers to this
		/// object's own AudioSource whenever it is used.
		/// </summary>
		private AudioSource _audio;

		/// <summary>
		/// The effects level is used by every PlayAudio case except Win and Lose. Because the field
		/// is public, other code can change it without it being saved to preferences.
		/// </summary>
		public float _soundVolume;
		/// <summary>
		/// The music level is mirrored to the BGM source by SetMusicVolume and is also the volume
		/// for the Win and Lose clips.
		/// </summary>
		public float _musicVolume;

		/// <summary>
		/// Loads both volume levels before the base singleton setup runs, so they are already
		/// settled by the time Start loads clips or anything calls PlayAudio.
		/// </summary>
		public override void Awake() {
			_audio = GetComponent<AudioSource>();

			// A key that was never written and a saved level of exactly 0 read the same here, so
			// both fall back to 0.5 and write 0.5 back. A player who set effects to 0 therefore
			// gets 0.5 after the next Awake.
			if(ObscuredPrefs.GetFloat("EffectsVolume") == 0) {
				_soundVolume = 0.5f;
				ObscuredPrefs.SetFloat("EffectsVolume", 0.5f);
			} else {
				_soundVolume = ObscuredPrefs.GetFloat("EffectsVolume");
			}

			// This is the same fallback for music. Only the branch that reads a nonzero saved
			// value pushes it to BGM; on the 0.5 default path the BGM source keeps whatever volume
			// it already has.
			if(ObscuredPrefs.GetFloat("MusicVolume") == 0) {
				_musicVolume = 0.5f;
				ObscuredPrefs.SetFloat("MusicVolume", 0.5f);
			} else {
				_musicVolume = ObscuredPrefs.GetFloat("MusicVolume");
				// Needs an active object named BGM carrying an AudioSource when Awake runs; if
				// Find returns null, the chained GetComponent call fails with a null reference.
				GameObject.Find("BGM").GetComponent<AudioSource>().volume = _musicVolume;
			}

			// The base Awake runs only after both volume fields have been set.
			base.Awake();
		}

		/// <summary>
		/// Runs after Awake, caches the camera position once and fills each clip field from a
		/// Resources path. PlayAudio depends on this having run, since before it the private clip
		/// fields are null.
		/// </summary>
		private void Start() {
			// Requires an object tagged MainCamera; the position captured here is only a starting
			// value, because PlayAudio replaces it on each call.
			_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").transform.position;

			// Resources.Load returns null for a missing path, and the as-cast yields null for an
			// asset that is not an AudioClip, so a bad path leaves its field null instead of
			// throwing here.
			AiHitPlayer = Resources.Load("Audio/PlayerHitAudio") as AudioClip;
			AiSwing = Resources.Load("Audio/AiSwingAudio") as AudioClip;
			ConsumableHeal = Resources.Load("Audio/ConsumableHealAudio") as AudioClip;
			ConsumableGravity = Resources.Load("Audio/ConsumableGravityAudio") as AudioClip;
			ConsumableSpeed = Resources.Load("Audio/ConsumableSpeedAudio") as AudioClip;
			ConsumableStun = Resources.Load("Audio/ConsumableStunAudio") as AudioClip;
			ConsumableTime = Resources.Load("Audio/ConsumableTimeAudio") as AudioClip;
			PlayerDrop = Resources.Load("Audio/PlayerDropAudio") as AudioClip;
			PlayerPickup = Resources.Load("Audio/PlayerPickupAudio") as AudioClip;
			PlayerPickupCoin = Resources.Load("Audio/Coin") as AudioClip;
			PlayerScored = Resources.Load("Audio/PlayerScoredAudio") as AudioClip;
			PlayerTeleportOut = Resources.Load("Audio/PlayerTeleportOutAudio") as AudioClip;
			PlayerWin = Resources.Load("Audio/PlayerWinAudio") as AudioClip;
			PlayerLose = Resources.Load("Audio/PlayerLoseAudio") as AudioClip;

			_star1 = Resources.Load("Audio/Star1") as AudioClip;
			_star2 = Resources.Load("Audio/Star2") as AudioClip;
			_star3 = Resources.Load("Audio/Star3") as AudioClip;
			_buttonPress1 = Resources.Load("Audio/Button1") as AudioClip;

			// Example: PlayAudio("foxPickup") plays foxPickup, which this block loads from
			// Audio/Critters/Tiger Pickup, so it sounds the same as tigerPickup. Changing one
			// critter's sound means changing its path string here, not its case in PlayAudio.
			catPickup = Resources.Load("Audio/Critters/Cat Pickup") as AudioClip;
			cowPickup = Resources.Load("Audio/Critters/Cow Pickup") as AudioClip;
			dogPickup = Resources.Load("Audio/Critters/Dog Pickup") as AudioClip;
			dragonflyPickup = Resources.Load("Audio/Critters/Bee Pickup") as AudioClip;
			duckPickup = Resources.Load("Audio/Critters/Duck Pickup") as AudioClip;
			eaglePickup = Resources.Load("Audio/Critters/Eagle Pickup") as AudioClip;
			elephantPickup = Resources.Load("Audio/Critters/Elephant Pickup") as AudioClip;
			fishPickup = Resources.Load("Audio/PlayerPickupAudio") as AudioClip;
			flyPickup = Resources.Load("Audio/Critters/Fly Pickup") as AudioClip;
			foxPickup = Resources.Load("Audio/Critters/Tiger Pickup") as AudioClip;
			frogPickup = Resources.Load("Audio/Critters/Frog Pickup") as AudioClip;
			giraffePickup = Resources.Load("Audio/Critters/Horse Pickup") as AudioClip;
			henPickup = Resources.Load("Audio/Critters/Hen Pickup") as AudioClip;
			hippoPickup = Resources.Load("Audio/Critters/Tiger Pickup") as AudioClip;
			horsePickup = Resources.Load("Audio/Critters/Horse Pickup") as AudioClip;
			ladybugPickup = Resources.Load("Audio/Critters/Bee Pickup") as AudioClip;
			leopardPickup = Resources.Load("Audio/Critters/Tiger Pickup") as AudioClip;
			monkeyPickup = Resources.Load("Audio/Critters/Monkey Pickup") as AudioClip;
			mousePickup = Resources.Load("Audio/Critters/Mouse Pickup") as AudioClip;
			octopusPickup = Resources.Load("Audio/PlayerPickupAudio") as AudioClip;
			owlPickup = Resources.Load("Audio/Critters/Owl Pickup") as AudioClip;
			pandaPickup = Resources.Load("Audio/Critters/Tiger Pickup") as AudioClip;
			pigPickup = Resources.Load("Audio/Critters/Pig Pickup") as AudioClip;
			quailPickup = Resources.Load("Audio/Critters/quail Pickup") as AudioClip;
			rabbitPickup = Resources.Load("Audio/Critters/Rabbit Pickup") as AudioClip;
			sharkPickup = Resources.Load("Audio/Critters/Shark Pickup") as AudioClip;
			sheepPickup = Resources.Load("Audio/Critters/Sheep Pickup") as AudioClip;
			spiderPickup = Resources.Load("Audio/Critters/Ant Pickup") as AudioClip;
			tigerPickup = Resources.Load("Audio/Critters/Tiger Pickup") as AudioClip;
			whalePickup = Resources.Load("Audio/Critters/whale Pickup") as AudioClip;
			wolfPickup = Resources.Load("Audio/Critters/Tiger Pickup") as AudioClip;
			zebraPickup = Resources.Load("Audio/Critters/Horse Pickup") as AudioClip;

			// Drop clips load in the same critter order as the pickups, and each drop message in
			// PlayAudio reads the field of the same name.
			catDrop = Resources.Load("Audio/Critters/Cat Drop") as AudioClip;
			cowDrop = Resources.Load("Audio/Critters/Cow Drop") as AudioClip;
			dogDrop = Resources.Load("Audio/Critters/Dog Drop") as AudioClip;
			dragonflyDrop = Resources.Load("Audio/Critters/Bee Drop") as AudioClip;
			duckDrop = Resources.Load("Audio/Critters/Duck Drop") as AudioClip;
			eagleDrop = Resources.Load("Audio/Critters/Eagle Drop") as AudioClip;
			elephantDrop = Resources.Load("Audio/Critters/Elephant Drop") as AudioClip;
			fishDrop = Resources.Load("Audio/Critters/Fish Drop") as AudioClip;
			flyDrop = Resources.Load("Audio/Critters/Bee Drop") as AudioClip;
			foxDrop = Resources.Load("Audio/Critters/Tiger Drop") as AudioClip;
			frogDrop = Resources.Load("Audio/Critters/Frog Drop") as AudioClip;
			giraffeDrop = Resources.Load("Audio/Critters/Horse Drop") as AudioClip;
			henDrop = Resources.Load("Audio/Critters/Hen Drop") as AudioClip;
			hippoDrop = Resources.Load("Audio/Critters/Tiger Drop") as AudioClip;
			horseDrop = Resources.Load("Audio/Critters/Horse Drop") as AudioClip;
			ladybugDrop = Resources.Load("Audio/Critters/Bee Drop") as AudioClip;
			leopardDrop = Resources.Load("Audio/Critters/Tiger Drop") as AudioClip;
			monkeyDrop = Resources.Load("Audio/Critters/Monkey Drop") as AudioClip;
			mouseDrop = Resources.Load("Audio/Critters/Mouse Drop") as AudioClip;
			octopusDrop = Resources.Load("Audio/Critters/Fish Drop") as AudioClip;
			owlDrop = Resources.Load("Audio/Critters/Owl Drop") as AudioClip;
			pandaDrop = Resources.Load("Audio/Critters/Tiger Drop") as AudioClip;
			pigDrop = Resources.Load("Audio/Critters/Pig Drop") as AudioClip;
			quailDrop = Resources.Load("Audio/Critters/Quail Drop") as AudioClip;
			rabbitDrop = Resources.Load("Audio/Critters/Rabbit Drop") as AudioClip;
			sharkDrop = Resources.Load("Audio/Critters/Shark Drop") as AudioClip;
			sheepDrop = Resources.Load("Audio/Critters/Sheep Drop") as AudioClip;
			spiderDrop = Resources.Load("Audio/Critters/Ant Drop") as AudioClip;
			tigerDrop = Resources.Load("Audio/Critters/Tiger Drop") as AudioClip;
			whaleDrop = Resources.Load("Audio/Critters/whale Drop") as AudioClip;
			wolfDrop = Resources.Load("Audio/Critters/Tiger Drop") as AudioClip;
			zebraDrop = Resources.Load("Audio/Critters/Horse Drop") as AudioClip;

			// The asset paths spell SteelDrums with an s, while the fields and the PlayAudio
			// messages use SteelDrum.
			SteelDrumA = Resources.Load("Audio/SteelDrumsA") as AudioClip;
			SteelDrumB = Resources.Load("Audio/SteelDrumsB") as AudioClip;
			SteelDrumC = Resources.Load("Audio/SteelDrumsC") as AudioClip;
			SteelDrumD = Resources.Load("Audio/SteelDrumsD") as AudioClip;
			SteelDrumE = Resources.Load("Audio/SteelDrumsE") as AudioClip;
			SteelDrumF = Resources.Load("Audio/SteelDrumsF") as AudioClip;
			SteelDrumG = Resources.Load("Audio/SteelDrumsG") as AudioClip;
		}

		/// <summary>
		/// Saves first, then updates the cached value and the BGM source at once, so the change is
		/// heard immediately. It looks up BGM by name on every call, with the same null-reference
		/// risk as Awake. A value of 0 is saved but becomes 0.5 at the next Awake.
		/// </summary>
		public void SetMusicVolume(float value) {
			ObscuredPrefs.SetFloat("MusicVolume", value);
			_musicVolume = value;
			GameObject.Find("BGM").GetComponent<AudioSource>().volume = value;
		}

		/// <summary>
		/// Only stores the level; nothing already playing changes. The new value reaches the
		/// component's AudioSource and the volume passed to each temporary source at the next
		/// PlayAudio call.
		/// </summary>
		public void SetEffectsVolume(float value) {
			_soundVolume = value;
			ObscuredPrefs.SetFloat("EffectsVolume", value);
		}

		/// <summary>
		/// Dispatches on an exact, case-sensitive message string. A message with no matching case
		/// plays nothing and reports nothing. Each call re-reads the MainCamera position, so a
		/// moving camera still gets sounds at its current place. Cases that pass a null clip reach
		/// PlayClipAtPoint unchanged.
		/// </summary>
		public void PlayAudio(string msg) {
			// Refreshed here, not just in Start, because the camera position can differ between
			// calls.
			_mainCamera = GameObject.FindGameObjectWithTag("MainCamera").transform.position;

			_audio = GetComponent<AudioSource>();
			// Set before the switch, so _audio matches the current effects level even for cases
			// that never use it.
			_audio.volume = _soundVolume;

			switch(msg) {
			case "AiSwing": {
					break;
				}
			case "AiHitPlayer": {
					AudioSource.PlayClipAtPoint(AiHitPlayer, _mainCamera, _soundVolume);
					break;
				}
			case "ConsumableGravity": {
					AudioSource.PlayClipAtPoint(ConsumableGravity, _mainCamera, _soundVolume);
					break;
				}
			case "ConsumableHeal": {
					AudioSource.PlayClipAtPoint(ConsumableHeal, _mainCamera, _soundVolume);
					break;
				}
			case "ConsumableSpeed": {
					AudioSource.PlayClipAtPoint(ConsumableSpeed, _mainCamera, _soundVolume);
					break;
				}
			case "ConsumableStun": {
					AudioSource.PlayClipAtPoint(ConsumableStun, _mainCamera, _soundVolume);
					break;
				}
			case "ConsumableTime": {
					AudioSource.PlayClipAtPoint(ConsumableTime, _mainCamera, _soundVolume);
					break;
				}
			case "PlayerTeleportOut": {
					AudioSource.PlayClipAtPoint(PlayerTeleportOut, _mainCamera, _soundVolume);
					break;
				}
			case "PlayerTeleportIn": {
					AudioSource.PlayClipAtPoint(PlayerTeleportOut, _mainCamera, _soundVolume);
					break;
				}
			case "PlayerDrop": {
					AudioSource.PlayClipAtPoint(PlayerDrop, _mainCamera, _soundVolume);
					break;
				}
			case "PlayerPickup": {
					AudioSource.PlayClipAtPoint(PlayerPickup, _mainCamera, _soundVolume);
					break;
				}
			case "PlayerPickupCoin": {
					AudioSource.PlayClipAtPoint(PlayerPickupCoin, _mainCamera, _soundVolume);
					break;
				}
			case "PlayerScored": {
					AudioSource.PlayClipAtPoint(PlayerScored, _mainCamera, _soundVolume);
					break;
				}
			// Lose and Win take the music volume instead of the effects volume, so they follow the
			// music setting.
			case "Lose": {
					AudioSource.PlayClipAtPoint(PlayerLose, _mainCamera, _musicVolume);
					break;
				}
			case "Win": {
					// Time.timeScale is forced to 1 only around the PlayClipAtPoint call and
					// restored straight after. A previous scale such as 0 is therefore back in
					// place before PlayAudio returns, and later code sees no change.
					var cPrevTimeScale = Time.timeScale;
					Time.timeScale = 1;
					AudioSource.PlayClipAtPoint(PlayerWin, _mainCamera, _musicVolume);
					Time.timeScale = cPrevTimeScale;
					break;
				}
			// The star cases repeat the same time-scale wrap as Win but use the effects volume.
			case "Star1": {
					var cPrevTimeScale = Time.timeScale;
					Time.timeScale = 1;
					AudioSource.PlayClipAtPoint(_star1, _mainCamera, _soundVolume);
					Time.timeScale = cPrevTimeScale;
					break;
				}
			case "Star2": {
					var cPrevTimeScale = Time.timeScale;
					Time.timeScale = 1;
					AudioSource.PlayClipAtPoint(_star2, _mainCamera, _soundVolume);
					Time.timeScale = cPrevTimeScale;
					break;
				}
			case "Star3": {
					var cPrevTimeScale = Time.timeScale;
					Time.timeScale = 1;
					AudioSource.PlayClipAtPoint(_star3, _mainCamera, _soundVolume);
					Time.timeScale = cPrevTimeScale;
					break;
				}
			// Button1 plays on this object's own AudioSource with PlayOneShot rather than a
			// temporary source at the camera, so its loudness comes from _audio.volume.
			// PlayOneShot lets repeated presses overlap instead of restarting the clip.
			case "Button1": {
					_audio.volume = _soundVolume;
					_audio.PlayOneShot(_buttonPress1);
					break;
				}
			// Critter messages start with a lowercase letter and match their field names one for
			// one, unlike the capitalised messages above.
			case "catPickup": {
					AudioSource.PlayClipAtPoint(catPickup, _mainCamera, _soundVolume);
					break;
				}
			case "cowPickup": {
					AudioSource.PlayClipAtPoint(cowPickup, _mainCamera, _soundVolume);
					break;
				}
			case "dogPickup": {
					AudioSource.PlayClipAtPoint(dogPickup, _mainCamera, _soundVolume);
					break;
				}
			case "dragonflyPickup": {
					AudioSource.PlayClipAtPoint(dragonflyPickup, _mainCamera, _soundVolume);
					break;
				}
			case "duckPickup": {
					AudioSource.PlayClipAtPoint(duckPickup, _mainCamera, _soundVolume);
					break;
				}
			case "eaglePickup": {
					AudioSource.PlayClipAtPoint(eaglePickup, _mainCamera, _soundVolume);
					break;
				}
			case "elephantPickup": {
					AudioSource.PlayClipAtPoint(elephantPickup, _mainCamera, _soundVolume);
					break;
				}
			case "fishPickup": {
					AudioSource.PlayClipAtPoint(fishPickup, _mainCamera, _soundVolume);
					break;
				}
			case "flyPickup": {
					AudioSource.PlayClipAtPoint(flyPickup, _mainCamera, _soundVolume);
					break;
				}
			case "foxPickup": {
					AudioSource.PlayClipAtPoint(foxPickup, _mainCamera, _soundVolume);
					break;
				}
			case "frogPickup": {
					AudioSource.PlayClipAtPoint(frogPickup, _mainCamera, _soundVolume);
					break;
				}
			case "giraffePickup": {
					AudioSource.PlayClipAtPoint(giraffePickup, _mainCamera, _soundVolume);
					break;
				}
			case "henPickup": {
					AudioSource.PlayClipAtPoint(henPickup, _mainCamera, _soundVolume);
					break;
				}
			case "hippoPickup": {
					AudioSource.PlayClipAtPoint(hippoPickup, _mainCamera, _soundVolume);
					break;
				}
			case "horsePickup": {
					AudioSource.PlayClipAtPoint(horsePickup, _mainCamera, _soundVolume);
					break;
				}
			case "ladybugPickup": {
					AudioSource.PlayClipAtPoint(ladybugPickup, _mainCamera, _soundVolume);
					break;
				}
			case "leopardPickup": {
					AudioSource.PlayClipAtPoint(leopardPickup, _mainCamera, _soundVolume);
					break;
				}
			case "monkeyPickup": {
					AudioSource.PlayClipAtPoint(monkeyPickup, _mainCamera, _soundVolume);
					break;
				}
			case "mousePickup": {
					AudioSource.PlayClipAtPoint(mousePickup, _mainCamera, _soundVolume);
					break;
				}
			case "octopusPickup": {
					AudioSource.PlayClipAtPoint(octopusPickup, _mainCamera, _soundVolume);
					break;
				}
			case "owlPickup": {
					AudioSource.PlayClipAtPoint(owlPickup, _mainCamera, _soundVolume);
					break;
				}
			case "pandaPickup": {
					AudioSource.PlayClipAtPoint(pandaPickup, _mainCamera, _soundVolume);
					break;
				}
			case "pigPickup": {
					AudioSource.PlayClipAtPoint(pigPickup, _mainCamera, _soundVolume);
					break;
				}
			case "quailPickup": {
					AudioSource.PlayClipAtPoint(quailPickup, _mainCamera, _soundVolume);
					break;
				}
			case "rabbitPickup": {
					AudioSource.PlayClipAtPoint(rabbitPickup, _mainCamera, _soundVolume);
					break;
				}
			case "sharkPickup": {
					AudioSource.PlayClipAtPoint(sharkPickup, _mainCamera, _soundVolume);
					break;
				}
			case "sheepPickup": {
					AudioSource.PlayClipAtPoint(sheepPickup, _mainCamera, _soundVolume);
					break;
				}
			case "spiderPickup": {
					AudioSource.PlayClipAtPoint(spiderPickup, _mainCamera, _soundVolume);
					break;
				}
			case "tigerPickup": {
					AudioSource.PlayClipAtPoint(tigerPickup, _mainCamera, _soundVolume);
					break;
				}
			case "whalePickup": {
					AudioSource.PlayClipAtPoint(whalePickup, _mainCamera, _soundVolume);
					break;
				}
			case "wolfPickup": {
					AudioSource.PlayClipAtPoint(wolfPickup, _mainCamera, _soundVolume);
					break;
				}
			case "zebraPickup": {
					AudioSource.PlayClipAtPoint(zebraPickup, _mainCamera, _soundVolume);
					break;
				}
			// The drop cases mirror the pickup cases: same critter list, same effects volume and
			// same camera position.
			case "catDrop": {
					AudioSource.PlayClipAtPoint(catDrop, _mainCamera, _soundVolume);
					break;
				}
			case "cowDrop": {
					AudioSource.PlayClipAtPoint(cowDrop, _mainCamera, _soundVolume);
					break;
				}
			case "dogDrop": {
					AudioSource.PlayClipAtPoint(dogDrop, _mainCamera, _soundVolume);
					break;
				}
			case "dragonflyDrop": {
					AudioSource.PlayClipAtPoint(dragonflyDrop, _mainCamera, _soundVolume);
					break;
				}
			case "duckDrop": {
					AudioSource.PlayClipAtPoint(duckDrop, _mainCamera, _soundVolume);
					break;
				}
			case "eagleDrop": {
					AudioSource.PlayClipAtPoint(eagleDrop, _mainCamera, _soundVolume);
					break;
				}
			case "elephantDrop": {
					AudioSource.PlayClipAtPoint(elephantDrop, _mainCamera, _soundVolume);
					break;
				}
			case "fishDrop": {
					AudioSource.PlayClipAtPoint(fishDrop, _mainCamera, _soundVolume);
					break;
				}
			case "flyDrop": {
					AudioSource.PlayClipAtPoint(flyDrop, _mainCamera, _soundVolume);
					break;
				}
			case "foxDrop": {
					AudioSource.PlayClipAtPoint(foxDrop, _mainCamera, _soundVolume);
					break;
				}
			case "frogDrop": {
					AudioSource.PlayClipAtPoint(frogDrop, _mainCamera, _soundVolume);
					break;
				}
			case "giraffeDrop": {
					AudioSource.PlayClipAtPoint(giraffeDrop, _mainCamera, _soundVolume);
					break;
				}
			case "henDrop": {
					AudioSource.PlayClipAtPoint(henDrop, _mainCamera, _soundVolume);
					break;
				}
			case "hippoDrop": {
					AudioSource.PlayClipAtPoint(hippoDrop, _mainCamera, _soundVolume);
					break;
				}
			case "horseDrop": {
					AudioSource.PlayClipAtPoint(horseDrop, _mainCamera, _soundVolume);
					break;
				}
			case "ladybugDrop": {
					AudioSource.PlayClipAtPoint(ladybugDrop, _mainCamera, _soundVolume);
					break;
				}
			case "leopardDrop": {
					AudioSource.PlayClipAtPoint(leopardDrop, _mainCamera, _soundVolume);
					break;
				}
			case "monkeyDrop": {
					AudioSource.PlayClipAtPoint(monkeyDrop, _mainCamera, _soundVolume);
					break;
				}
			case "mouseDrop": {
					AudioSource.PlayClipAtPoint(mouseDrop, _mainCamera, _soundVolume);
					break;
				}
			case "octopusDrop": {
					AudioSource.PlayClipAtPoint(octopusDrop, _mainCamera, _soundVolume);
					break;
				}
			case "owlDrop": {
					AudioSource.PlayClipAtPoint(owlDrop, _mainCamera, _soundVolume);
					break;
				}
			case "pandaDrop": {
					AudioSource.PlayClipAtPoint(pandaDrop, _mainCamera, _soundVolume);
					break;
				}
			case "pigDrop": {
					AudioSource.PlayClipAtPoint(pigDrop, _mainCamera, _soundVolume);
					break;
				}
			case "quailDrop": {
					AudioSource.PlayClipAtPoint(quailDrop, _mainCamera, _soundVolume);
					break;
				}
			case "rabbitDrop": {
					AudioSource.PlayClipAtPoint(rabbitDrop, _mainCamera, _soundVolume);
					break;
				}
			case "sharkDrop": {
					AudioSource.PlayClipAtPoint(sharkDrop, _mainCamera, _soundVolume);
					break;
				}
			case "sheepDrop": {
					AudioSource.PlayClipAtPoint(sheepDrop, _mainCamera, _soundVolume);
					break;
				}
			case "spiderDrop": {
					AudioSource.PlayClipAtPoint(spiderDrop, _mainCamera, _soundVolume);
					break;
				}
			case "tigerDrop": {
					AudioSource.PlayClipAtPoint(tigerDrop, _mainCamera, _soundVolume);
					break;
				}
			case "whaleDrop": {
					AudioSource.PlayClipAtPoint(whaleDrop, _mainCamera, _soundVolume);
					break;
				}
			case "wolfDrop": {
					AudioSource.PlayClipAtPoint(wolfDrop, _mainCamera, _soundVolume);
					break;
				}
			case "zebraDrop": {
					AudioSource.PlayClipAtPoint(zebraDrop, _mainCamera, _soundVolume);
					break;
				}
			// The steel drum notes are played as effects with _soundVolume, so the music setting
			// does not affect them.
			case "SteelDrumA": {
					AudioSource.PlayClipAtPoint(SteelDrumA, _mainCamera, _soundVolume);
					break;
				}
			case "SteelDrumB": {
					AudioSource.PlayClipAtPoint(SteelDrumB, _mainCamera, _soundVolume);
					break;
				}
			case "SteelDrumC": {
					AudioSource.PlayClipAtPoint(SteelDrumC, _mainCamera, _soundVolume);
					break;
				}
			case "SteelDrumD": {
					AudioSource.PlayClipAtPoint(SteelDrumD, _mainCamera, _soundVolume);
					break;
				}
			case "SteelDrumE": {
					AudioSource.PlayClipAtPoint(SteelDrumE, _mainCamera, _soundVolume);
					break;
				}
			case "SteelDrumF": {
					AudioSource.PlayClipAtPoint(SteelDrumF, _mainCamera, _soundVolume);
					break;
				}
			case "SteelDrumG": {
					AudioSource.PlayClipAtPoint(SteelDrumG, _mainCamera, _soundVolume);
					break;
				}
			}
		}
	}
}
