using System.Collections.Generic;
using UnityEngine;
using Xunit;

class CountingUpdateable : RareUpdateable
{
	public int updates;
	protected override void RareUpdate() { updates++; }
}

[Collection("Engine")]
public class UpdateAndPoolTests
{
	public UpdateAndPoolTests() { MiscWorld.Fresh(); PlayerMover.cachedPlayerLastPosLL = new Vector2(-16, -16); }

	// J13: the player stands at (0, 0); what is within its square turns every frame, what is far does not.
	[Fact]
	public void NearComponentsUpdateEveryFrameFarOnesSlowly()
	{
		AutoRotate near = null, far = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			near = new GameObject("near torch") { transform = { position = new Vector3(5, 0, 5) } }.AddComponent<AutoRotate>();
			far = new GameObject("far torch") { transform = { position = new Vector3(100, 0, 100) } }.AddComponent<AutoRotate>();
		});
		Engine.Run(10);
		float nearAngle = near.transform.localRotation.eulerAngles.y, farAngle = far.transform.localRotation.eulerAngles.y;
		Engine.RunSeconds(2);
		Assert.InRange(near.transform.localRotation.eulerAngles.y - nearAngle, 19.5f, 20.5f);
		Assert.Equal(farAngle, far.transform.localRotation.eulerAngles.y, 3);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void FarUpdatesComeAboutEveryRareUpdateInterval()
	{
		CountingUpdateable near = null, far = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			near = new GameObject("near") { transform = { position = new Vector3(1, 0, 1) } }.AddComponent<CountingUpdateable>();
			far = new GameObject("far") { transform = { position = new Vector3(-50, 0, 0) } }.AddComponent<CountingUpdateable>();
		});
		Engine.Run(10);
		near.updates = far.updates = 0;
		Engine.RunSeconds(3);
		Assert.InRange(near.updates, 140, 151);
		Assert.InRange(far.updates, 4, 6);
		Assert.Equal(RareUpdateable.UpdateMode.Slow, far.currentUpdateMode);
	}

	[Fact]
	public void PooledObjectIsReusedAndRestarted()
	{
		Engine.Build(() => MiscWorld.Settings());
		GameObject prefab = Engine.Prefab(() => { var p = new GameObject("spark"); p.AddComponent<SimpleTimeout>().lifeSpan = 1; return p; });
		GameObject first = ShmPool.Spawn(prefab);
		Engine.RunSeconds(0.5f);
		Assert.True(first.activeSelf);
		Engine.RunSeconds(0.6f);
		Assert.False(first.activeSelf);

		GameObject second = ShmPool.Spawn(prefab);
		Assert.Same(first, second);
		Engine.Run(2);
		Assert.True(second.activeSelf);
		Engine.RunSeconds(1.1f);
		Assert.False(second.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ReviverStartsTheObjectAgainAndLeaves()
	{
		AudioSource source = null;
		Engine.Build(() => {
			var go = new GameObject("fountain");
			source = go.AddComponent<AudioSource>();
			source.clip = new AudioClip();
			go.AddComponent<StartAudioOnStart>();
			go.AddComponent<Reviver>().enableTime = 1;
		});
		Engine.Step();
		Assert.True(source.isPlaying);
		BroadcastedFunctions.OnDeath(source.gameObject);
		Assert.False(source.isPlaying);
		Engine.RunSeconds(1.1f);
		Assert.True(source.isPlaying);
		Assert.Null(source.GetComponent<Reviver>());
	}
}

[Collection("Engine")]
public class EventAndLifetimeTests
{
	public EventAndLifetimeTests() { MiscWorld.Fresh(); }

	// J36: a door goes when the player has dodged more than twice; a spark goes by its timeout.
	[Fact]
	public void ObjectsGoOnEventAndOnTimeout()
	{
		DestroyOnEvent door = null;
		SimpleTimeout spark = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			door = new GameObject("door").AddComponent<DestroyOnEvent>();
			door.eventToTrigger = NTDEvent.Event.PlayerDodge;
			door.greaterThan = 2;
			spark = new GameObject("spark").AddComponent<SimpleTimeout>();
			spark.lifeSpan = 1;
		});
		Engine.Step();
		for (int i = 0; i < 2; i++) NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 });
		NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerRush, count = 5 });
		Engine.Step();
		Assert.True(door);
		NTDEvent.ReportEvent(new NTDEvent { name = NTDEvent.Event.PlayerDodge, count = 1 });
		Engine.Step();
		Assert.False(door);
		Assert.True(spark);
		Engine.RunSeconds(1.1f);
		Assert.False(spark);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ObjectGoesWhenResourcePassesThreshold()
	{
		DestroyOnResource wall = null;
		Engine.Build(() => {
			MiscWorld.Settings();
			wall = new GameObject("wall").AddComponent<DestroyOnResource>();
			wall.resource = "gold";
			wall.greaterThan = 10;
		});
		Engine.Step();
		ResourceManager.Instance.AddResource("gold", 10, ResourceManager.AdditionSource.none);
		Engine.Step();
		Assert.True(wall);
		ResourceManager.Instance.AddResource("gold", 1, ResourceManager.AdditionSource.none);
		Engine.Step();
		Assert.False(wall);
	}

	[Fact]
	public void DeathStopsTheTimeout()
	{
		SimpleTimeout spark = null;
		Engine.Build(() => {
			spark = new GameObject("spark").AddComponent<SimpleTimeout>();
			spark.removeOnDeath = true;
		});
		Engine.Step();
		BroadcastedFunctions.OnDeath(spark.gameObject);
		Engine.RunSeconds(4);
		Assert.False(spark);
		Assert.True(spark.gameObject);
	}
}

[Collection("Engine")]
public class DebugOverlayTests
{
	public DebugOverlayTests() { MiscWorld.Fresh(); }

	// J43: the scene holds the cheat menu and both FPS watchers; drawUI is off so they remove themselves.
	[Fact]
	public void DebugOverlaysRemoveThemselves()
	{
		UILabel label = null;
		Engine.Build(() => {
			GameObject s = MiscWorld.Settings();
			s.AddComponent<CheatGUIManager>();
			s.AddComponent<FPSWatcher>();
			var fps = new GameObject("fps");
			label = fps.AddComponent<UILabel>();
			fps.AddComponent<NGUIFPSWatcher>();
		});
		Engine.Run(2);
		Assert.Null(NTDSettings.Instance.GetComponent<CheatGUIManager>());
		Assert.Null(NTDSettings.Instance.GetComponent<FPSWatcher>());
		Assert.Null(label.GetComponent<NGUIFPSWatcher>());
		Assert.False(label.enabled);
		Assert.Empty(Engine.exceptions);
	}
}
