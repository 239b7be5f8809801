// The prefabs (templates) the scenes and the game instantiate: what Unity's prefab assets would hold, with the
// components, references and inspector values the game's code reads (blank art).
//
// Level tiles sit on the level editor's hex grid (flat-top hexagons of side 11.04: columns 16.56 apart, rows 19.12):
// the tile's origin is the middle of its floor top; a solid box of one cell (16.56 x 19.12) carries the avatars, and
// the active parts are triggers on layer 2 ("Ignore Raycast"), so ground rays, missiles and the crosshair pass them.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Prefabs
{
	const int IgnoreRaycastLayer = 2;
	const float HexSide = 11.04f;
	/// <summary>The floor box of one cell: column spacing by the flat-to-flat width.</summary>
	static readonly Vector3 CellSize = new Vector3(1.5f * HexSide, 1f, 1.7320508f * HexSide);

	/// <summary>The level tile prefabs (PersistentData.levelTiles; the level editor's tile lists).</summary>
	public static readonly List<GameObject> Tiles = new List<GameObject>();

	public static GameObject Player, Avatar, VirusAvatar, Missile, VoiceChat;
	public static GameObject ForceEffect, SpawnEffect, Gibs, MissileDeathEffect, ScoreEffect, VirusPickupEffect;
	public static GameObject FloorTile, RedSpawnTile, BlueSpawnTile, RedScorePointTile, BlueScorePointTile, VirusPickupTile;
	public static GameObject JumpPadTile, BoosterTile, TurbineTile, PushTrapTile, LaserTrapTile, KillBoxTile;

	/// <summary>Builds every prefab with Engine.Prefab(name, build): "Player", "Avatar", "VirusAvatar", "ScoreEffect", the tiles...</summary>
	public static void Register()
	{
		// effects first: the others point at them
		ForceEffect = Engine.Prefab("ForceEffect", () =>
		{
			GameObject go = new GameObject("ForceEffect");
			go.AddComponent<MeshRenderer>();
			go.AddComponent<ForceEffect>().LifeTime = 0.75f;
			return go;
		});
		SpawnEffect = Engine.Prefab("SpawnEffect", () =>
		{
			GameObject go = new GameObject("SpawnEffect");
			SpawnEffect effect = go.AddComponent<SpawnEffect>();
			effect.ps1 = Obj("Ring", go).AddComponent<ParticleSystem>();
			effect.ps2 = Obj("Sparks", go).AddComponent<ParticleSystem>();
			effect.ps3 = Obj("Glow", go).AddComponent<ParticleSystem>();
			go.AddComponent<LifeTime>().lifeTime = 2f;
			return go;
		});
		MissileDeathEffect = Engine.Prefab("MissileDeathEffect", () =>
		{
			GameObject go = new GameObject("MissileDeathEffect");
			MissileDeathEffect effect = go.AddComponent<MissileDeathEffect>();
			effect.ps1 = Obj("Burst", go).AddComponent<ParticleSystem>();
			effect.ps2 = Obj("Sparks", go).AddComponent<ParticleSystem>();
			go.AddComponent<LifeTime>().lifeTime = 1f;
			return go;
		});
		Gibs = Engine.Prefab("Gibs", () =>
		{
			GameObject go = new GameObject("Gibs");
			IronManGib gib = go.AddComponent<IronManGib>();
			gib.target = Obj("GibTarget", go);
			gib.target.transform.localPosition = new Vector3(0f, 3f, 0f);
			gib.deathEffect = Clip("gibs", 1f);
			for (int i = 0; i < 6; i++)
			{
				GameObject piece = Obj("Giblet" + (i + 1), go);
				float angle = i * 60f * Mathf.Deg2Rad;
				piece.transform.localPosition = new Vector3(Mathf.Cos(angle) * 0.5f, 0.2f * i, Mathf.Sin(angle) * 0.5f);
				piece.AddComponent<MeshRenderer>();
				piece.AddComponent<Giblet>();
			}
			return go;
		});
		ScoreEffect = Engine.Prefab("ScoreEffect", () =>
		{
			GameObject go = new GameObject("ScoreEffect");
			go.AddComponent<ParticleSystem>();
			go.AddComponent<scoreGuiController>().lifetime = 5f;
			return go;
		});
		VirusPickupEffect = Engine.Prefab("VirusPickupEffect", () =>
		{
			GameObject go = new GameObject("VirusPickupEffect");
			go.AddComponent<ParticleSystem>();
			go.AddComponent<LifeTime>().lifeTime = 1.5f;
			return go;
		});

		Missile = Engine.Prefab("Missile", BuildMissile);
		VirusAvatar = Engine.Prefab("VirusAvatar", BuildVirus);
		Avatar = Engine.Prefab("Avatar", BuildAvatar);

		// Player.Start hands this to Network.Instantiate, which finds the prefab again by this name
		VoiceChat = Engine.Prefab("VoiceChat", () =>
		{
			GameObject go = new GameObject("VoiceChat");
			go.AddComponent<NetworkView>();
			go.AddComponent<AudioSource>();
			go.AddComponent<USpeaker>().SpeakerMode = SpeakerMode.Remote;
			go.AddComponent<SpeechDataController>();
			go.AddComponent<SpeechTalkController>();
			return go;
		});
		Player = Engine.Prefab("Player", () =>
		{
			GameObject go = new GameObject("Player");
			go.AddComponent<NetworkView>();
			go.AddComponent<Player>().voiceChatPrefab = VoiceChat;
			return go;
		});

		RegisterTiles();
	}

	// ---- missile, virus, avatar ----

	static GameObject BuildMissile()
	{
		GameObject go = new GameObject("Missile");
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.useGravity = false; // it flies by MovePosition; a solid, moving body, so clients get OnCollisionEnter
		go.AddComponent<SphereCollider>().radius = 0.25f;
		TrailRenderer trail = go.AddComponent<TrailRenderer>(); // the root's renderer (MarkForDestory hides it)
		go.AddComponent<AudioSource>();
		MissileScript missile = go.AddComponent<MissileScript>();
		missile.gibs = Gibs;
		missile.deathEffect = MissileDeathEffect;
		missile.launchedSFX = Clip("missile-launch", 0.5f);
		missile.flyingSFX = Clip("missile-flying", 1f);
		missile.deathSFX = Clip("missile-death", 0.8f);
		missile.redTeamHandTexture = Tex("missile-red");
		missile.redTeamHandSpecular = Tex("missile-red-specular");
		missile.redTeamHandEmissive = Tex("missile-red-emissive");
		missile.redTeamTrailMat = new Material { name = "trail-red" };
		missile.blueTeamHandTexture = Tex("missile-blue");
		missile.blueTeamHandSpecular = Tex("missile-blue-specular");
		missile.blueTeamHandEmissive = Tex("missile-blue-emissive");
		missile.blueTeamTrailMat = new Material { name = "trail-blue" };
		missile.handMesh = Obj("MissileHand", go).AddComponent<MeshRenderer>();
		missile.trail = trail;
		missile.trailParticleEffects = new[] { Obj("TrailParticles", go).AddComponent<ParticleSystem>() };
		return go;
	}

	static GameObject BuildVirus()
	{
		GameObject go = new GameObject("VirusAvatar");
		Rigidbody body = go.AddComponent<Rigidbody>();
		body.isKinematic = true; // a dynamic body only while dropped (server)
		body.drag = 0.5f;
		BoxCollider box = go.AddComponent<BoxCollider>(); // solid only while dropped (server)
		box.size = new Vector3(0.8f, 0.8f, 0.8f);
		box.enabled = false;
		go.AddComponent<AudioSource>();
		VirusAvatar virus = go.AddComponent<VirusAvatar>();
		virus.pickupEffect = VirusPickupEffect;
		virus.pickupSFX = Clip("virus-pickup", 1f);

		GameObject mesh = Obj("VirusMesh", go);
		mesh.AddComponent<MeshRenderer>();
		virus.virusSpinScript = mesh.AddComponent<Spin>();

		// the pickup sphere: avatars touching it take the virus (server)
		GameObject trigger = Obj("PickupTrigger", go);
		trigger.layer = IgnoreRaycastLayer;
		SphereCollider sphere = trigger.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.radius = 1f;
		trigger.AddComponent<VirusAvatarCollisionDetection>();
		return go;
	}

	static GameObject BuildAvatar()
	{
		GameObject go = new GameObject("Avatar");
		// feet at the origin: the ground rays start at the bottom of the controller
		CharacterController controller = go.AddComponent<CharacterController>();
		controller.radius = 0.5f;
		controller.height = 2f;
		controller.center = new Vector3(0f, 1f, 0f);
		go.AddComponent<NetworkView>();
		go.AddComponent<Animator>();
		go.AddComponent<AudioSource>();
		Avatar avatar = go.AddComponent<Avatar>();
		avatar.missilePrefab = Missile;
		avatar.forceVFX = ForceEffect;
		avatar.GIBPrefab = Gibs;
		avatar.spawnEffect = SpawnEffect;

		avatar.redTeamTexture = Tex("avatar-red");
		avatar.redTeamSpecular = Tex("avatar-red-specular");
		avatar.redTeamEmissive = Tex("avatar-red-emissive");
		avatar.blueTeamTexture = Tex("avatar-blue");
		avatar.blueTeamSpecular = Tex("avatar-blue-specular");
		avatar.blueTeamEmissive = Tex("avatar-blue-emissive");
		avatar.redTeamHandTexture = Tex("hand-red");
		avatar.redTeamHandSpecular = Tex("hand-red-specular");
		avatar.redTeamHandEmissive = Tex("hand-red-emissive");
		avatar.blueTeamHandTexture = Tex("hand-blue");
		avatar.blueTeamHandSpecular = Tex("hand-blue-specular");
		avatar.blueTeamHandEmissive = Tex("hand-blue-emissive");

		avatar.deathSFX = Clip("avatar-death", 1f);
		avatar.scoreSFX = Clip("avatar-score", 1f);
		avatar.walkSFX = Clip("avatar-walk", 1f);
		avatar.sprintSFX = Clip("avatar-sprint", 1f);
		avatar.jetpackingSFX = Clip("avatar-jetpack", 1f);
		avatar.swapedSFX = Clip("avatar-swapped", 1f);
		avatar.meleeActivatedSFX = Clip("avatar-melee", 0.5f);

		GameObject body = Obj("Body", go);
		avatar.fullMesh = body.AddComponent<SkinnedMeshRenderer>();

		// the hand that holds the virus when others see this avatar (the local view uses the main camera's)
		avatar.remoteVirusHoldingHand = Obj("RemoteVirusHoldingHand", go);
		avatar.remoteVirusHoldingHand.transform.localPosition = new Vector3(0.5f, 1.2f, 0.5f);

		GameObject jetLeft = Obj("JetPackLeft", go);
		jetLeft.transform.localPosition = new Vector3(-0.25f, 1.2f, -0.4f);
		GameObject jetRight = Obj("JetPackRight", go);
		jetRight.transform.localPosition = new Vector3(0.25f, 1.2f, -0.4f);
		avatar.jetPackEffects = new[] { jetLeft.AddComponent<ParticleSystem>(), jetRight.AddComponent<ParticleSystem>() };
		GameObject sprint = Obj("SprintEffect", go);
		sprint.transform.localPosition = new Vector3(0f, 0.2f, -0.4f);
		avatar.sprintEffect = sprint.AddComponent<ParticleSystem>();

		avatar.oneShotPlayer = Obj("OneShotPlayer", go).AddComponent<AudioSource>();

		// the first-person arms (shown only to the avatar's own player) with their legacy clips
		GameObject firstPerson = Obj("FirstPersonMesh", go);
		firstPerson.transform.localPosition = new Vector3(0f, 1.5f, 0f);
		Animation animation = firstPerson.AddComponent<Animation>();
		animation.AddClip(Anim("recoil", 0.3f), "recoil");
		animation.AddClip(Anim("melee", 0.4f), "melee");
		animation.AddClip(Anim("win", 2f), "win");
		firstPerson.AddComponent<FirstPersonMesh>();
		Obj("FirstPersonArms", firstPerson).AddComponent<SkinnedMeshRenderer>().enabled = false;
		return go;
	}

	// ---- level tiles ----

	static void RegisterTiles()
	{
		Tiles.Clear();
		FloorTile = Tile("FloorTile", "Floor", "Floor", "A plain floor tile.", "TileTerrain", new Color(0.5f, 0.5f, 0.5f, 1f), true, null);
		RedSpawnTile = Tile("RedSpawnTile", "RedSpawn", "Red Spawn", "Red team players spawn here.", "TileObjective", Color.red, true,
			(tile, mesh) => Spawn(tile, Team.Red));
		BlueSpawnTile = Tile("BlueSpawnTile", "BlueSpawn", "Blue Spawn", "Blue team players spawn here.", "TileObjective", Color.blue, true,
			(tile, mesh) => Spawn(tile, Team.Blue));
		RedScorePointTile = Tile("RedScorePointTile", "RedScorePoint", "Red Score Point", "Red team scores by bringing the virus here.",
			"TileObjective", new Color(1f, 0.5f, 0.5f, 1f), true, (tile, mesh) => Score(tile, mesh, Team.Red));
		BlueScorePointTile = Tile("BlueScorePointTile", "BlueScorePoint", "Blue Score Point", "Blue team scores by bringing the virus here.",
			"TileObjective", new Color(0.5f, 0.5f, 1f, 1f), true, (tile, mesh) => Score(tile, mesh, Team.Blue));
		VirusPickupTile = Tile("VirusPickupTile", "VirusPickup", "Virus Pickup", "The virus appears here.", "TileObjective", Color.green, true,
			(tile, mesh) =>
			{
				// the virus rests at this point, above the middle of the floor
				GameObject area = Part("VirusPickupPoint", tile, Vector3.zero, new Vector3(3f, 3f, 3f));
				area.transform.localPosition = new Vector3(0f, 1.5f, 0f);
				area.tag = "VirusPickupPoint";
				area.AddComponent<NetworkView>();
				area.AddComponent<VirusPickupAreaScript>();
			});
		JumpPadTile = Tile("JumpPadTile", "JumpPad", "Jump Pad", "Throws players up in the air.", "TileMisc", Color.yellow, true,
			(tile, mesh) =>
			{
				GameObject pad = Part("JumpPad", tile, new Vector3(0f, 0.5f, 0f), new Vector3(10f, 1f, 10f));
				pad.AddComponent<MeshRenderer>();
				pad.AddComponent<JumpPad>().jumpVelocity = new Vector3(0f, 15f, 0f);
			});
		BoosterTile = Tile("BoosterTile", "Booster", "Booster", "Pushes players forward along the tile's direction.", "TileMisc",
			new Color(1f, 0.6f, 0f, 1f), true, (tile, mesh) =>
			{
				GameObject booster = Part("Booster", tile, new Vector3(0f, 0.5f, 0f), new Vector3(10f, 1f, 10f));
				booster.AddComponent<MeshRenderer>();
				booster.AddComponent<Booster>().boostVelocity = new Vector3(0f, 5f, 25f);
			});
		TurbineTile = Tile("TurbineTile", "Turbine", "Turbine", "Pulls flying players down.", "TileTrap", new Color(0f, 1f, 1f, 1f), true,
			(tile, mesh) =>
			{
				GameObject turbine = Part("Turbine", tile, new Vector3(0f, 10f, 0f), new Vector3(12f, 20f, 12f));
				TurbineTrap trap = turbine.AddComponent<TurbineTrap>();
				trap.pullAccel = 15f;
				trap.pullDirection = new Vector3(0f, -1f, 0f);
				GameObject blades = Obj("Blades", tile);
				blades.transform.localPosition = new Vector3(0f, 0.2f, 0f);
				blades.AddComponent<MeshRenderer>();
				blades.AddComponent<TurbineSpinner>().rotationSpeed = 90f;
			});
		PushTrapTile = Tile("PushTrapTile", "PushTrap", "Push Trap", "A turret that blasts players who come close.", "TileTrap",
			new Color(1f, 0f, 1f, 1f), true, (tile, mesh) =>
			{
				GameObject zone = Part("PushTrap", tile, new Vector3(0f, 1.5f, 0f), new Vector3(12f, 3f, 12f));
				PushTrap trap = zone.AddComponent<PushTrap>();
				trap.Turret = Obj("Turret", tile);
				trap.Turret.transform.localPosition = new Vector3(0f, 0.5f, 0f);
				trap.Turret.AddComponent<MeshRenderer>();
				Animation fire = trap.Turret.AddComponent<Animation>();
				fire.clip = Anim("push", 0.5f);
				fire.AddClip(fire.clip, "push");
				trap.ForceEffect = ForceEffect;
			});
		LaserTrapTile = Tile("LaserTrapTile", "LaserTrap", "Laser Trap", "Lasers fire when players or missiles pass.", "TileTrap",
			new Color(0.6f, 0f, 1f, 1f), true, (tile, mesh) =>
			{
				GameObject lasers = Part("LaserTrap", tile, new Vector3(0f, 1.5f, 0f), new Vector3(12f, 3f, 12f));
				lasers.AddComponent<MeshRenderer>();
				lasers.AddComponent<Animator>();
				lasers.AddComponent<AudioSource>();
				lasers.AddComponent<LaserTrapController>().soundEffect = Clip("laser-trap", 1f);
			});
		// a pit: no floor; the kill volume lies below the floor level
		KillBoxTile = Tile("KillBoxTile", "KillBox", "Kill Box", "A pit: players who fall in die.", "TileTrap", new Color(0.2f, 0.2f, 0.2f, 1f), false,
			(tile, mesh) =>
			{
				Part("KillBox", tile, new Vector3(0f, -5.25f, 0f), new Vector3(CellSize.x, 9.5f, CellSize.z)).AddComponent<KillBox>();
				GameObject pit = Obj("Pit", tile);
				pit.transform.localPosition = new Vector3(0f, -10f, 0f);
				pit.AddComponent<MeshRenderer>();
			});
	}

	/// <summary>A tile prefab: LevelTileBase with its names and editor tag, the floor (solid box and mesh) when asked, then its parts.</summary>
	static GameObject Tile(string prefabName, string tileName, string displayName, string tooltip, string editorTag, Color color, bool floor,
		Action<GameObject, MeshRenderer> parts)
	{
		GameObject prefab = Engine.Prefab(prefabName, () =>
		{
			GameObject tile = new GameObject(prefabName);
			tile.tag = editorTag;
			LevelTileBase tileBase = tile.AddComponent<LevelTileBase>();
			tileBase.tileName = tileName;
			tileBase.displayName = displayName;
			tileBase.tooltip = tooltip;
			tileBase.editorColor = color;
			MeshRenderer mesh = null;
			if (floor)
			{
				BoxCollider box = tile.AddComponent<BoxCollider>();
				box.center = new Vector3(0f, -0.5f, 0f);
				box.size = CellSize;
				mesh = Obj("Hex", tile).AddComponent<MeshRenderer>();
			}
			parts?.Invoke(tile, mesh);
			return tile;
		});
		Tiles.Add(prefab);
		return prefab;
	}

	/// <summary>A child of a tile with a trigger box (local centre and size) on the "Ignore Raycast" layer.</summary>
	static GameObject Part(string name, GameObject tile, Vector3 center, Vector3 size)
	{
		GameObject go = Obj(name, tile);
		go.layer = IgnoreRaycastLayer;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.center = center;
		box.size = size;
		return go;
	}

	/// <summary>A team's spawn point in the middle of the tile, facing the tile's forward; its trigger tells when it is taken.</summary>
	static void Spawn(GameObject tile, Team team)
	{
		GameObject point = Part("SpawnPoint", tile, new Vector3(0f, 1f, 0f), new Vector3(3f, 2f, 3f));
		point.tag = "SpawnPoint";
		point.AddComponent<NetworkView>();
		point.AddComponent<SpawnPoint>().spawnTeam = team;
	}

	/// <summary>A team's score point over the tile; it lights the tile's own mesh.</summary>
	static void Score(GameObject tile, MeshRenderer mesh, Team team)
	{
		GameObject point = Part("ScorePoint", tile, new Vector3(0f, 2f, 0f), new Vector3(10f, 4f, 10f));
		ScorePoint score = point.AddComponent<ScorePoint>();
		score.team = team;
		score.tileMesh = mesh;
	}

	// ---- helpers ----

	static GameObject Obj(string name, GameObject parent)
	{
		var go = new GameObject(name);
		go.transform.SetParentLocal(parent.transform);
		return go;
	}

	static Texture2D Tex(string name) { return new Texture2D(1, 1) { name = name }; }

	static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 22050), 1, 22050, false); }

	static AnimationClip Anim(string name, float seconds) { return new AnimationClip { name = name, length = seconds }; }
}
