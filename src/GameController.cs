/*
 * Runs one level of a ring-chain puzzle. Circles ride a rotating platform in an ordered list whose
 * index 0 is a heavy pivot, and the player fires new circles into the chain. Update reads input,
 * detects and removes runs of matching colors and checks for win or loss. FixedUpdate calls Step,
 * which sets velocities, moves rockets, runs Physics2D.Simulate and then snaps every circle back
 * onto the ring in list order. Both loops share the platform lists, the level state and the
 * player, and both stop while the level state is paused.
 */
using System.Collections.Generic;
using Pelnelin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Speeds are in world units per second and are given to circles as velocities along their
	/// clockwise or counterclockwise direction.
	/// </summary>
	private const float PivotSpeed = 2;
	private const float CircleSpeed = 5;
	private const float SameColorCatchupSpeed = 15;
	private const int PivotIdx = 0;
	private const float ThrowVelocity = 30;
	private const float RadiusExpansionSpeed = 2.5f;
	/// <summary>
	/// The pivot's huge mass against 100 for chain circles and 1 for shots makes it nearly
	/// immovable in collisions, so the chain packs up against it.
	/// </summary>
	private const float PivotCircleMass = 1e10f;
	private const float PlatformCircleMass = 100;
	private const float ShotCircleMass = 1;
	private const float RocketSpeed = 10;

	public GameObject matchEffectPrefab;
	public GameObject explosionEffectPrefab;
	public GameObject rocketPrefab;
	public GameObject circlePrefab;
	public GameObject levelCompletePopupPrefab;
	public GameObject gameOverPopupPrefab;

	[Header("Assign Only For Testing")]
	public LevelConfig levelConfig;

	public Platform platform;
	public PlayerViewController playerViewController;
	public TutorialFinger tutorialFinger;
	public GameUIController gameUiController;
	public GameCamera gameCamera;

	/// <summary>
	/// Shared by Update, Step and the popup callbacks; its paused, gameOver, levelComplete and
	/// rewardedConsumed flags gate most of the logic.
	/// </summary>
	private readonly LevelState levelState = new LevelState();

	private MatchDetection matchDetection;
	private Monster monster;
	private Player player;

	private Vector2 inputStartPos;
	private Quaternion inputStartRotation;
	/// <summary>
	/// True from finger down to finger up; while it is set the gun follows the finger.
	/// </summary>
	private bool rotate;

	private void Awake()
	{
		// Must run first, because CreateMonster, CreatePlayer and the capacity below all read
		// levelConfig.
		SetupLevel();
		monster = levelConfig.CreateMonster();
		player = levelConfig.CreatePlayer();

		matchDetection = new MatchDetection();

		// At least 20 slots, and one more than the starting chain: 10 steps gives 20 and 30 steps
		// gives 31. Set before the camera update and GenerateFirstCircles, which divide the ring
		// by it.
		platform.circleCapacity = Mathf.Max(20, levelConfig.monsterStartCircleInfoStepList.NumberOfSteps + 1);
		Debug.Log("Platform: " + platform.circleCapacity);

		playerViewController.SetRemainingCircleNumber(player.numberOfCircles);
		gameCamera.UpdateSizeAndPosImmediate(platform.transform.position, platform.PlatformRadius);
		GenerateFirstCircles();

		if (!AdmobSDKManager.Instance.HasInterstitial())
		{
			AdmobSDKManager.Instance.RequestInterstitial();
		}

		if (!AdmobSDKManager.Instance.HasRewardedVideo())
		{
			AdmobSDKManager.Instance.RequestRewardedBasedVideo();
		}

		var level = LevelManager.LastUnlockedLevel;
		if (levelState.showInter)
		{
			AdmobSDKManager.Instance.ShowInterstitial();
			FirebaseSDKManager.Instance.SendInter(level);
		}

		FirebaseSDKManager.Instance.SendLevelStart(level);

		gameUiController.restartButton.onClick.AddListener(CustomSceneManager.LoadGame);
	}

	private void GenerateFirstCircles()
	{
		var monsterStepGenerator = new CircleInfoGenerator(levelConfig.monsterStartCircleInfoStepList);

		var angle = 360f;
		// Each starting circle takes one slot of the ring: with capacity 20 the circles sit at
		// 360, 342, 324 degrees and so on, so index order follows falling angle.
		var angleStep = 360 / (float)platform.circleCapacity;
		for (var i = 0; i < levelConfig.monsterStartCircleInfoStepList.NumberOfSteps; i++)
		{
			var localPos = LoopMath.AngleToLocalPos(angle, platform.PlatformRadius);
			var circle = CreateCircle(monsterStepGenerator.Generate(), localPos);
			circle.Velocity = circle.ClockwiseDir * 50;
			circle.gameObject.layer = LayerNames.PlatformCircle;
			circle.colliding = true;
			// Starting circles go straight to full size and platform mass, unlike shots, which
			// start small and grow in Step.
			circle.Radius = Circle.MaxCircleRadius;
			circle.Mass = PlatformCircleMass;
			circle.UpdateRotation();

			platform.circles.Add(circle);

			angle -= angleStep;
		}
	}

	private void SetupLevel()
	{
		levelConfig = LevelManager.LastUnlockedLevelConfig;
	}

	private void Update()
	{
		HandleInput();

		// Debug-only chain view: each endpoint is pushed outward by half a unit per index, so the
		// drawn zigzag shows the list order in the Scene view.
		for (var i = 0; i < platform.circles.Count - 1; i++)
		{
			var fromPos = (Vector2) platform.circles[i].transform.position;
			var fromLocalPos = (Vector2)platform.circles[i].transform.localPosition;
			fromPos += fromLocalPos.normalized * i * .5f;

			var toPos = (Vector2) platform.circles[i + 1].transform.position;
			var toLocalPos = (Vector2)platform.circles[i + 1].transform.localPosition;
			toPos += toLocalPos.normalized * (i + 1) * .5f;
			Debug.DrawLine(fromPos, toPos, Color.black);
		}

		if (!levelState.Paused)
		{
			// TrackGameState must run between detection and removal, because it reads
			// MightHaveMatch from this pass and the circle counts before matched circles are
			// removed.
			matchDetection.DetectMatches(platform.circles, platform.circleCapacity);
			TrackGameState();
			RemoveMatches(platform.circles, matchDetection.results);
		}

		// The finger object is optional and is left null in levels without a tutorial.
		if (tutorialFinger != null)
		{
			tutorialFinger.UpdateTarget(platform.circles, player);
		}
	}

	private void HandleInput()
	{
		if (DalInput.IsFingerDown())
		{
			rotate = true;
		}

		if (rotate)
		{
			// The finger's screen position is mapped to world space, and the gun is turned so that
			// its local up points at it.
			var touchPos =
				(Vector2) gameCamera.gameCamera.ScreenToWorldPoint(DalInput.FingerScreenPos());

			var targetDir = touchPos - (Vector2) playerViewController.gunTransform.position;
			var angle = Vector2.SignedAngle(Vector3.up, targetDir);
			playerViewController.gunTransform.localRotation = Quaternion.Euler(0, 0, angle);
		}

		// Release only requests a shot; Step fires it on the next physics step, and Step clears
		// the request whether or not a circle was fired.
		if (rotate && DalInput.IsFingerUp())
		{
			rotate = false;
			player.shoot = true;
		}
	}

	private void FixedUpdate()
	{
		if (!levelState.Paused)
		{
			Step(Time.fixedDeltaTime);
		}
	}

	private void Step(float deltaTime)
	{
		// Read once per step and shared by CalculateVelocities and the generation branch below.
		levelState.monsterGenerating = !monster.GenerationComplete();

		foreach (var circle in platform.circles)
		{
			var radius = circle.Radius;
			// Each radius relaxes toward MaxCircleRadius by 2.5 per second in either direction, so
			// small shots grow and circles scaled up by IncreasePlatformCapacity shrink back. If
			// fixedDeltaTime is 0.02, that is 0.05 per step.
			if (radius < Circle.MaxCircleRadius)
			{
				radius = Mathf.Min(radius + deltaTime * RadiusExpansionSpeed, Circle.MaxCircleRadius);
			}
			else
			{
				radius = Mathf.Max(radius - deltaTime * RadiusExpansionSpeed, Circle.MaxCircleRadius);
			}

			circle.Radius = radius;
		}

		HandleNewCircles(platform, deltaTime);
		// Keeps capacity at least one above the circle count. With capacity 20 and 19 circles num
		// is 0; with 22 circles num is 3, and capacity becomes 23.
		if (platform.circles.Count >= platform.circleCapacity - 1)
		{
			var num = platform.circles.Count - platform.circleCapacity + 1;

			for (var i = 0; i < num; i++)
			{
				IncreasePlatformCapacity();
			}
		}

		CalculateVelocities(platform, levelState.monsterGenerating);
		UpdateRockets(platform);

		// Physics is stepped by hand here, and FixPositionsAndCollisions then projects the
		// simulated positions back onto the ring.
		Physics2D.Simulate(deltaTime);

		FixPositionsAndCollisions(platform);

		// player logic
		if (player.numberOfCircles > 0 && player.shoot)
		{
			var shootingCirclePos = (Vector2) playerViewController.shootingPosTransform.position;
			// Circles are children of the platform, so the world muzzle point is converted into
			// platform-local space for CreateCircle.
			var shootingCircleLocalPos =
				(Vector2) platform.transform.InverseTransformPoint(shootingCirclePos);

			// The three upcoming colors are read before Generate consumes the first one, so the
			// view can show what follows this shot.
			var nextColors = new Color[3];
			for (var i = 0; i < nextColors.Length; i++)
			{
				nextColors[i] = player.circleInfoGenerator.PeekColor(i).color;
			}

			playerViewController.Shoot(nextColors);

			var circle = CreateCircle(player.circleInfoGenerator.Generate(), shootingCircleLocalPos);
			circle.Velocity = playerViewController.gunTransform.up * ThrowVelocity;
			circle.Radius = Circle.CircleInitRadius;
			circle.gameObject.layer = LayerNames.ShootingCircle;
			circle.Mass = ShotCircleMass;
			circle.transform.rotation = Quaternion.Euler(0,
				0,
				Vector2.SignedAngle(Vector3.up, circle.Velocity));

			// Shots wait in newCircles until HandleNewCircles sees them colliding and inserts them
			// into the chain.
			platform.newCircles.Add(circle);
			player.numberOfCircles--;
			playerViewController.SetRemainingCircleNumber(player.numberOfCircles);
		}

		player.shoot = false;

		if (levelState.monsterGenerating)
		{
			if (platform.circles.Count > 0)
			{
				var circleInfo = monster.GenerateUpdate(deltaTime);
				if (circleInfo != null)
				{
					// Each new monster circle appears 20 degrees past the pivot's angle and gets
					// the tripled speed until it first touches the circle ahead.
					var angle = 180f;
					if (platform.circles.Count > 0)
					{
						angle = platform.circles[PivotIdx].anglePos;
					}

					angle += 20;
					var localPos = LoopMath.AngleToLocalPos(angle, platform.PlatformRadius);
					Debug.DrawLine(Vector2.zero,
						platform.transform.TransformPoint(localPos),
						Color.red,
						1);
					var circle = CreateCircle(circleInfo, localPos);
					circle.Velocity = circle.ClockwiseDir * 50;
					circle.gameObject.layer = LayerNames.PlatformCircle;
					circle.colliding = true;
					circle.monsterGeneratedExtraSpeed = true;

					platform.newCircles.Add(circle);
					circle.UpdateRotation();
				}
			}
			else
			{
				// Once the chain is empty the monster is told to stop generating.
				monster.StopGeneration();
			}
		}


		UpdatePlayerGeneratorColors();

		foreach (var circle in platform.circles)
		{
			// Each circle is turned to match its ring angle, so its sprite orientation follows its
			// place on the ring.
			circle.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -circle.anglePos));
		}

		if (platform.circles.Count > 0)
		{
			platform.monsterHead.InterpolatePos(platform.circles[PivotIdx].transform,
				platform.PlatformRadius,
				deltaTime);
		}

		platform.monsterHead.UpdateGenerateAnimation(monster.NormalizedGenerationTime,
			levelState.monsterGenerating);
	}
	
	private void TrackGameState()
	{
		if (levelState.gameOver || levelState.levelComplete)
		{
			return;
		}

		// The level is complete only when the monster has stopped generating and the chain is
		// empty.
		if (!levelState.monsterGenerating && platform.circles.Count == 0)
		{
			LevelComplete();
		}
		else
		{
			// onlyStone holds only if the chain is not empty, every chain circle and every circle
			// in flight is stone, no rocket is flying and the player has no shots left.
			var onlyStone = platform.circles.Count != 0;
			for (var i = 0; i < platform.circles.Count; i++)
			{
				onlyStone = onlyStone && platform.circles[i].color == CircleColorEnum.CircleColorStone;
				if (!onlyStone)
				{
					break;
				}
			}

			for (var i = 0; i < platform.newCircles.Count; i++)
			{
				onlyStone = onlyStone && platform.newCircles[i].color == CircleColorEnum.CircleColorStone;
				if (!onlyStone)
				{
					break;
				}
			}

			var hasRocket = platform.rockets.Count != 0;
			onlyStone = onlyStone && !hasRocket && player.numberOfCircles == 0;

			// Either no color can be cleared any more, or no match is possible and nothing is left
			// in flight, in hand or as a rocket.
			if (onlyStone
				|| (!matchDetection.MightHaveMatch
					&& platform.newCircles.Count == 0
					&& player.numberOfCircles == 0
					&& !hasRocket
					&& !levelState.gameOver))
			{
				GameOver();
			}
		}
	}

	private void GameOver()
	{
		levelState.gameOver = true;

		var gameOverInstance = Instantiate(gameOverPopupPrefab);

		var gameOverPopup = gameOverInstance.GetComponent<GameOverPopup>();
		gameOverPopup.restartButton.onClick.AddListener(CustomSceneManager.LoadGame);

		// Continue is offered once per scene; after it is used, later game overs hide the rewarded
		// area.
		if (!levelState.rewardedConsumed)
		{
			gameOverPopup.continueButton.onClick.AddListener(delegate
			{
				if (AdmobSDKManager.Instance.HasRewardedVideo())
				{
					FirebaseSDKManager.Instance.SendRewarded(LevelManager.LastUnlockedLevel);
					// A watched video grants 5 more circles and resumes play; a skipped one
					// reloads the scene.
					AdmobSDKManager.Instance.ShowRewardedVideo(delegate(bool watched)
					{
						if (watched)
						{
							player.numberOfCircles += 5;
							gameOverPopup.GetComponent<DalPopup>().Remove();
							levelState.gameOver = false;
							levelState.rewardedConsumed = true;
							playerViewController.SetRemainingCircleNumber(player.numberOfCircles);
						}
						else
						{
							CustomSceneManager.LoadGame();
						}
					});
				}
				else if (AdmobSDKManager.Instance.HasInterstitial())
				{
					FirebaseSDKManager.Instance.SendInter(LevelManager.LastUnlockedLevel);
					AdmobSDKManager.Instance.ShowInterstitial();
					player.numberOfCircles += 5;
					gameOverPopup.GetComponent<DalPopup>().Remove();
					levelState.gameOver = false;
					levelState.rewardedConsumed = true;
					playerViewController.SetRemainingCircleNumber(player.numberOfCircles);
				}
			});
		}
		else
		{
			gameOverPopup.rewardedContainer.SetActive(false);
		}
	}

	private void LevelComplete()
	{
		levelState.levelComplete = true;
		// Progress is advanced and saved before the popup appears, so leaving the scene still
		// keeps the unlock.
		LevelManager.LastUnlockedLevel += 1;
		DalDataManager.Save();

		gameCamera.CompleteEffect(platform.monsterHead.transform.position);
		var levelCompletePopup = Instantiate(levelCompletePopupPrefab);
		levelCompletePopup.GetComponent<LevelCompletePopup>().continueButton.onClick.AddListener(delegate
		{
			// Past the last level the player is sent to the main menu instead of another game.
			if (LevelManager.LastUnlockedLevel > LevelManager.NumberOfLevels)
			{
				CustomSceneManager.LoadMainMenu();
			}
			else
			{
				CustomSceneManager.LoadGame();
			}
		});
	}

	private void RemoveMatches(List<Circle> circles, MatchDetection.MatchInfo[] matchResults)
	{
		// matchResults is indexed in parallel with circles, so all scans run before any RemoveAt
		// shifts the indices.
		var removed = new bool[circles.Count];
		for (var i = 0; i < circles.Count; i++)
		{
			// A run of three or more takes one point off each member's counter. A circle with
			// counter 2 must qualify in two separate passes before it is removed.
			if (matchResults[i].matchNumber >= 3 && !matchResults[i].waitFlag)
			{
				circles[i].remainingMatchCounter--;
				removed[i] = circles[i].remainingMatchCounter <= 0;
				circles[i].UpdateMatchCounter();
			}
		}

		for (var i = 0; i < circles.Count; i++)
		{
			if (matchResults[i].matchNumber >= 3 && !matchResults[i].waitFlag)
			{
				// Specialities fire on every qualifying pass, even when the circle survives
				// because its counter is still above zero.
				var generateMoreSpeciality = circles[i].speciality as GenerateMoreSpeciality;
				if (generateMoreSpeciality != null)
				{
					monster.StartGeneration(generateMoreSpeciality.number);
				}

				if (circles[i].speciality == CircleSpecialityEnum.RocketSpeciality)
				{
					var circlePos = (Vector2) circles[i].transform.position;

					var rocket =
						Instantiate(rocketPrefab, circlePos, Quaternion.identity, platform.transform)
							.GetComponent<Rocket>();
					var rocket2 =
						Instantiate(rocketPrefab, circlePos, Quaternion.identity, platform.transform)
							.GetComponent<Rocket>();

					rocket.clockwiseDir = true;
					rocket2.clockwiseDir = false;

					var rocketLocalPos = (Vector2) rocket.transform.localPosition;
					var rocket2LocalPos = (Vector2) rocket2.transform.localPosition;

					// The two rockets fly out radially from the platform centre, turned by +10 and
					// -10 degrees. Their launch speed is 70, and UpdateRockets later steers them
					// toward speed 10.
					rocket.Velocity = Quaternion.Euler(0, 0, 10) * rocketLocalPos.normalized
					                  * RocketSpeed * 7;
					rocket2.Velocity = Quaternion.Euler(0, 0, -10) * rocket2LocalPos.normalized * RocketSpeed
					                   * 7;

					rocket.transform.rotation = Quaternion.Euler(new Vector3(0, 0,
						Vector2.SignedAngle(Vector3.up, rocket.Velocity)));
					rocket2.transform.rotation = Quaternion.Euler(new Vector3(0,
						0,
						Vector2.SignedAngle(Vector3.up, rocket2.Velocity)));

					platform.rockets.Add(rocket);
					platform.rockets.Add(rocket2);
				}
			}
		}

		// Removal runs backward so that RemoveAt does not shift circles that are still to be
		// visited. Circles flagged to explode by a rocket leave here too, with an extra explosion
		// effect.
		for (var i = circles.Count - 1; i >= 0; i--)
		{
			if (removed[i])
			{
				GenerateMatchEffect(circles[i].transform.position, circles[i].color.color);
				Destroy(circles[i].gameObject);
				circles.RemoveAt(i);
			}
			else if (circles[i].explode)
			{
				GenerateExplosionEffect(circles[i].transform.position, Color.black);
				GenerateMatchEffect(circles[i].transform.position, circles[i].color.color);
				Destroy(circles[i].gameObject);
				circles.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Sets every chain velocity before physics runs. The pivot creeps clockwise at 2, the others
	/// push at 5, or 15 for fresh monster circles. When the monster is idle, same-colored circles
	/// also close their gaps.
	/// </summary>
	private static void CalculateVelocities(Platform platform, bool monsterGenerating)
	{
		var circles = platform.circles;
		if (circles.Count == 0)
		{
			return;
		}

		var pivot = circles[PivotIdx];
		pivot.Velocity = pivot.ClockwiseDir * PivotSpeed;
		// The pivot is given its flag and heavy mass on every step, because the pull-back below
		// can hand the role to another circle.
		pivot.SetPivot(true);
		pivot.Mass = PivotCircleMass;

		for (var i = 1; i < circles.Count; i++)
		{
			if (circles[i].monsterGeneratedExtraSpeed)
			{
				circles[i].Velocity = circles[i].ClockwiseDir * CircleSpeed * 3;
			}
			else
			{
				circles[i].Velocity = circles[i].ClockwiseDir * CircleSpeed;
			}
		}

		if (!monsterGenerating)
		{
			for (var i = 0; i < circles.Count - 1; i++)
			{
				var circle = circles[i];
				var circleBehind = circles[i + 1];

				var minDistance = circle.Radius + circleBehind.Radius;

				// The circle behind chases a same-colored neighbor at up to 15. Lerp clamps t to
				// 0..1, so a 0.3 gap gives 30 percent of the way from its current velocity, and
				// gaps of 1 or more give the full chase speed.
				if (circle.color == circleBehind.color)
				{
					var targetVelocity = circleBehind.ClockwiseDir * SameColorCatchupSpeed;
					var distanceToCircle =
						Vector2.Distance(circleBehind.LocalPos, circle.LocalPos);
					distanceToCircle = Mathf.Max(0, distanceToCircle - minDistance);

					circleBehind.Velocity =
						Vector2.Lerp(circleBehind.Velocity, targetVelocity, distanceToCircle);
					circleBehind.SetFastMode(distanceToCircle > .1f);
				}
				else
				{
					circleBehind.SetFastMode(false);
				}
			}

			var pivotCatchupSpeed = RocketSpeed;
			var singleColor = true;
			for (var i = 0; i < circles.Count; i++)
			{
				singleColor = singleColor && circles[i].color == pivot.color;
			}

			// In a single-colored chain nothing is pulled to the pivot, because the tail and the
			// front already share the color.
			if (!singleColor)
			{
				// Walks from the tail while circles share the pivot's color and stops at the first
				// that does not. Index 1 is never pulled this way.
				for (var i = circles.Count - 1; i > 1; i--)
				{
					var circle = circles[i];

					var minDistance = circle.Radius + pivot.Radius;

					if (circle.color == pivot.color)
					{
						var targetVelocity = circle.CounterClockwiseDir * pivotCatchupSpeed;
						var distanceToCircle =
							Vector2.Distance(circle.LocalPos, pivot.LocalPos);
						distanceToCircle = Mathf.Max(0, distanceToCircle - minDistance);

						// Speed scales with the gap beyond touching: full 10 counterclockwise at a
						// gap of 1 or more, falling to zero at contact.
						circle.Velocity =
							Vector2.Lerp(Vector2.zero, targetVelocity, distanceToCircle);

						// Once within 0.1 of contact, the tail circle becomes the new pivot at
						// index 0, and the old pivot drops to platform mass.
						if (distanceToCircle < .1f)
						{
							pivot.SetPivot(false);
							pivot.Mass = PlatformCircleMass;

							// The moved circle now sits at index 0 and the others shift up by one, so
							// the circle that was at i - 1 is now at i and is walked next.
							circles.RemoveAt(i);
							circles.Insert(PivotIdx, circle);
							circle.SetFastMode(false);
							circle.SetPivot(true);
							circle.Mass = PivotCircleMass;
							pivot = circle;
							i++;
						}
						else
						{
							circle.SetFastMode(true);
						}
					}
					else
					{
						break;
					}
				}
			}
		}
	}

	private static void UpdateRockets(Platform platform)
	{
		// update rockets movement
		for (var i = platform.rockets.Count - 1; i >= 0; i--)
		{
			var rocket = platform.rockets[i];

			// A target is chosen once: the nearest circle in the rocket's own turning direction. A
			// destroyed target compares equal to null in Unity, so a new one is chosen on the next
			// step.
			if (rocket.targetCircle == null)
			{
				rocket.targetCircle = GetClosestCircle(platform.circles,
					LoopMath.AnglePos(rocket.transform.localPosition), rocket.clockwiseDir);
			}

			if (rocket.targetCircle != null)
			{
				var targetPos = rocket.targetCircle.transform.position;
				var targetRocketDir = ((Vector2) (targetPos - rocket.transform.position)).normalized;
				var velocity = rocket.Velocity;

				// Each physics step blends 20 percent of the way toward speed 10 aimed at the
				// target, so the launch speed of 70 bleeds off over a few steps.
				velocity = Vector2.Lerp(velocity, targetRocketDir * RocketSpeed, .2f);
				rocket.Velocity = velocity;
				rocket.transform.rotation =
					Quaternion.Euler(new Vector3(0, 0, Vector2.SignedAngle(Vector3.up, velocity)));
				rocket.targetSprite.transform.position = targetPos;

				var distToTargetCircle = Vector2.Distance(rocket.transform.position,
					rocket.targetCircle.transform.position);
				if (distToTargetCircle < .1f)
				{
					// A hit marks the rocket as contacted, so it is removed just below and fires
					// at no other circle.
					rocket.contactedWithCircle = true;
					// The circle is not destroyed here; RemoveMatches removes circles flagged to
					// explode in the next Update.
					rocket.targetCircle.explode = true;
				}
			}

			// With no circles left to target, the rocket is discarded at once.
			if (rocket.targetCircle == null || rocket.contactedWithCircle)
			{
				platform.rockets.RemoveAt(i);
				Destroy(rocket.gameObject);
			}
		}
	}

	private static void FixPositionsAndCollisions(Platform platform)
	{
		var circles = platform.circles;

		// set anglepos
		for (var i = 0; i < circles.Count; i++)
		{
			// Ring angles are taken from the positions left by the physics step, before overlaps
			// are resolved.
			circles[i].anglePos = LoopMath.AnglePos(circles[i].LocalPos);
		}

		var anglePerCircle = 360 / (float)platform.circleCapacity;

		for (var i = 0; i < circles.Count - 1; i++)
		{
			// fix overlaps
			var circle = circles[i];
			var circleBehind = circles[i + 1];
			var angleDist = LoopMath.MinDistance(circle.anglePos, circleBehind.anglePos);
			// Needed spacing in degrees: two radii of 0.5 on a 20-slot ring need (0.5 + 0.5) * 18
			// = 18 degrees.
			var minCircleDistance = (circle.Radius + circleBehind.Radius) * anglePerCircle;

			// Runs front to back, so a correction to one circle is carried on to every circle
			// behind it in the same pass.
			if (angleDist < minCircleDistance)
			{
				var newAnglePos = circle.anglePos - minCircleDistance;
				if (newAnglePos < 0)
				{
					newAnglePos += 360;
				}

				circleBehind.anglePos = newAnglePos;
				// Touching the circle ahead ends the tripled speed given to monster-generated
				// circles.
				circleBehind.monsterGeneratedExtraSpeed = false;
			}
		}

		// set local position from anglepos
		var radius = platform.PlatformRadius;
		for (var i = 0; i < circles.Count; i++)
		{
			var circle = circles[i];
			// Positions are rebuilt from the angles, so every circle ends exactly on the ring at
			// PlatformRadius.
			circle.LocalPos = LoopMath.AngleToLocalPos(circle.anglePos, radius);
		}
	}

	private static void FixPositionsAndCollisionsByPushing(Platform platform)
	{
		var circles = platform.circles;

		// set anglepos
		for (var i = 0; i < circles.Count; i++)
		{
			circles[i].anglePos = LoopMath.AnglePos(circles[i].LocalPos);
		}

		var anglePerCircle = 360 / (float)platform.circleCapacity;

		// The reverse of FixPositionsAndCollisions: it walks from the tail toward index 0 and
		// moves each front neighbor to a larger angle. It is used right after an insertion so that
		// the new circle pushes the chain ahead of it.
		for (var i = circles.Count - 1; i > 0; i--)
		{
			// fix overlaps
			var circle = circles[i];
			var circleBehind = circles[i - 1];
			var angleDist = LoopMath.MinDistance(circle.anglePos, circleBehind.anglePos);
			var minCircleDistance = (circle.Radius + circleBehind.Radius) * anglePerCircle;

			if (angleDist < minCircleDistance)
			{
				var newAnglePos = circle.anglePos + minCircleDistance;

				if (newAnglePos < 0)
				{
					newAnglePos += 360;
				}

				circleBehind.anglePos = newAnglePos;
			}
		}

		// set local position from anglepos
		var radius = platform.PlatformRadius;
		for (var i = 0; i < circles.Count; i++)
		{
			var circle = circles[i];
			circle.LocalPos = LoopMath.AngleToLocalPos(circle.anglePos, radius);
		}
	}

	private static void HandleNewCircles(Platform platform, float deltaTime)
	{
		for (var i = 0; i < platform.newCircles.Count; i++)
		{
			var circle = platform.newCircles[i];

			// The colliding flag is set outside this class for shots; monster circles are created
			// with it already set, so they join the chain on the next step.
			if (circle.colliding)
			{
				circle.Mass = PlatformCircleMass;
				circle.gameObject.layer = LayerNames.PlatformCircle;
				platform.newCircles.RemoveAt(i);
				AddNewCircle(platform.circles, circle, LoopMath.AnglePos(circle.LocalPos));

				FixPositionsAndCollisionsByPushing(platform);
				// At most one circle joins the chain per step, and the push-out runs after each
				// join.
				break;
			}
			else
			{
				var viewportPos = (Vector2) Camera.main.WorldToViewportPoint(circle.transform.position);

				// A shot that leaves the main camera's 0..1 viewport without hitting the chain is
				// destroyed.
				if (!new Rect(Vector2.zero, Vector2.one).Contains(viewportPos))
				{
					Destroy(circle.gameObject);
					platform.newCircles.RemoveAt(i);
				}
			}
		}
	}

	/// <summary>
	/// With fewer than two circles the new one is simply appended. Otherwise it goes next to the
	/// circle nearest in angle: after that circle if it lies ahead of the new one clockwise,
	/// otherwise before it. Index 0 is redirected to the end so the pivot keeps its slot.
	/// </summary>
	private static void AddNewCircle(List<Circle> circles, Circle circle, float anglePos)
	{
		if (circles.Count == 0 || circles.Count == 1)
		{
			circles.Add(circle);
			return;
		}

		var closestIndex = 0;
		var minDistance = float.MaxValue;
		// On ties the strict less-than keeps the lowest index.
		for (var i = 0; i < circles.Count; i++)
		{
			var distance = LoopMath.MinDistance(anglePos, circles[i].anglePos);
			if (distance < minDistance)
			{
				closestIndex = i;
				minDistance = distance;
			}
		}

		var isFrontClockwise = LoopMath.IsFrontClockwise(anglePos, circles[closestIndex].anglePos);
		if (isFrontClockwise)
		{
			closestIndex++;
		}

		if (closestIndex == 0)
		{
			closestIndex = circles.Count;
		}

		circles.Insert(closestIndex, circle);
	}

	/// <summary>
	/// Uses directional distance, so a clockwise rocket picks the nearest circle ahead of it
	/// clockwise even when one just behind is closer. It returns null only for an empty list.
	/// </summary>
	private static Circle GetClosestCircle(List<Circle> circles, float anglePos, bool clockWise)
	{
		Debug.Log("Circle Number: " + circles.Count);
		if (circles.Count == 0)
		{
			return null;
		}

		var closestIndex = 0;
		var minDistance = float.MaxValue;
		if (clockWise)
		{
			for (var i = 0; i < circles.Count; i++)
			{
				var distance =
					LoopMath.ClockwiseDistance(anglePos,
						circles[i].anglePos);
				if (distance < minDistance)
				{
					closestIndex = i;
					minDistance = distance;
				}
			}
		}
		else
		{
			for (var i = 0; i < circles.Count; i++)
			{
				var distance =
					LoopMath.CounterclockwiseDistance(anglePos,
						circles[i].anglePos);
				if (distance < minDistance)
				{
					closestIndex = i;
					minDistance = distance;
				}
			}
		}

		return circles[closestIndex];
	}

	private Circle CreateCircle(CircleInfo circleInfo, Vector2 localPos)
	{
		// Circles are parented to the platform, so LocalPos is in the platform's rotating frame.
		var circle = Instantiate(circlePrefab, platform.transform).GetComponent<Circle>();
		circle.LocalPos = localPos;
		circle.SetColorAndSpeciality(circleInfo.color, circleInfo.speciality);

		return circle;
	}

	private void GenerateMatchEffect(Vector2 pos, Color color)
	{
		var matchEffect = Instantiate(matchEffectPrefab).GetComponent<MatchEffect>();
		matchEffect.SetColor(color);
		matchEffect.transform.position = pos;

		// After 0.2 seconds the particles freeze if the level has completed by then, so the final
		// burst stays visible under the popup.
		StartCoroutine(DalCoroutines.CallDelayedRealTime(delegate
		{
			if (levelState.levelComplete)
			{
				matchEffect.pSystem.Pause();
			}
		}, .2f));
	}

	private void GenerateExplosionEffect(Vector2 pos, Color color)
	{
		var explosionEffect = Instantiate(explosionEffectPrefab);
		explosionEffect.transform.position = pos;

		StartCoroutine(DalCoroutines.CallDelayedRealTime(delegate { Destroy(explosionEffect); }, 1));
	}

	/// <summary>
	/// Reused and cleared on each call instead of being allocated every step.
	/// </summary>
	private readonly HashSet<CircleColor> allColorsTemp = new HashSet<CircleColor>();

	/// <summary>
	/// Runs every physics step: colors no longer on the chain are banned from the player's
	/// generator, so upcoming shots only use colors that can still match.
	/// </summary>
	private void UpdatePlayerGeneratorColors()
	{
		allColorsTemp.Clear();
		for (var i = 0; i < platform.circles.Count; i++)
		{
			allColorsTemp.Add(platform.circles[i].color);
		}

		for (var i = 0; i < CircleColorEnum.Values.Length; i++)
		{
			var circleColor = CircleColorEnum.Values[i];
			if (allColorsTemp.Contains(circleColor))
			{
				player.circleInfoGenerator.colorFilter.UnBanColor(circleColor);
			}
			else
			{
				player.circleInfoGenerator.colorFilter.BanColor(circleColor);
			}
		}

		player.circleInfoGenerator.colorFilter.UpdateColorMappings();

		playerViewController.SetNextColors(player.circleInfoGenerator.PeekColor(0).color,
			player.circleInfoGenerator.PeekColor(1).color);

		playerViewController.SetNextSpeciality(player.circleInfoGenerator.PeekSpeciality(0));
	}

	private void IncreasePlatformCapacity()
	{
		// Circle radii are scaled by the capacity growth, for example 21/20 = 1.05, and the
		// relaxation in Step then brings them back toward MaxCircleRadius.
		var ratio = (platform.circleCapacity + 1) / (float)platform.circleCapacity;
		platform.circleCapacity++;
		for (var i = 0; i < platform.circles.Count; i++)
		{
			platform.circles[i].Radius *= ratio;
		}

		UpdateCameraAndPlayerPositions();
	}

	private void UpdateCameraAndPlayerPositions()
	{
		var pos = platform.transform.position;
		gameCamera.UpdateSizeAndPos(pos, platform.PlatformRadius);
	}

	/// <summary>
	/// Debug check on list order: for each wrapped triple, the second circle must lie no farther
	/// clockwise from the third than the first does. On a violation it logs the index and pauses
	/// the editor.
	/// </summary>
	private static void CheckOrders(List<Circle> circles, string errorMessage)
	{
		if (circles.Count < 3)
		{
			return;
		}

		for (var i = 0; i < circles.Count; i++)
		{
			var firstCircle = circles[i];
			var secondCircle = circles[(i + 1) % circles.Count];
			var thirdCircle = circles[(i + 2) % circles.Count];

			var firstPos = LoopMath.AnglePos(firstCircle.LocalPos);
			var secondPos = LoopMath.AnglePos(secondCircle.LocalPos);
			var thirdPos = LoopMath.AnglePos(thirdCircle.LocalPos);

			var distSecondThird = LoopMath.ClockwiseDistance(thirdPos, secondPos);
			var distFirstThird = LoopMath.ClockwiseDistance(thirdPos, firstPos);

			if (distSecondThird > distFirstThird)
			{
				Debug.LogError(errorMessage + " - idx: " + i);
				Debug.Break();
			}
		}
	}
}
