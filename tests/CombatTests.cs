using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CombatTests
{
	public CombatTests() { World.Reset(); World.Managers(); }

	static GameObject ShotPrefab(System.Action<GameObject> add)
	{
		return Engine.Prefab(() => {
			var go = new GameObject("Shot");
			go.AddComponent<Shot>().speed = 10;
			add(go);
			return go;
		});
	}

	static void Fire(GameObject shot, Vector2 from, Vector2 to)
	{
		var traj = new ZalvovexList<Vector3> { TileBase.LocalToWorld(from), TileBase.LocalToWorld(to) };
		Shot.Fire(from, to, shot.GetComponent<Shot>(), traj, null);
	}

	[Fact]
	public void J18_ShotLandsAndDamagesInItsRadius()
	{
		var near = World.Unit("Near", new Vector2(5, 0.5f), 10);
		var far = World.Unit("Far", new Vector2(5, 3), 10);
		var prefab = ShotPrefab(go => { var d = go.AddComponent<DamageInRadius>(); d.radius = 1; d.damager = new Damager(4); });
		Engine.Run(2);
		Fire(prefab, Vector2.zero, new Vector2(5, 0));
		Engine.RunSeconds(1);
		Assert.Empty(Engine.exceptions);
		Assert.Equal(6, near.hp);
		Assert.Equal(10, far.hp);
	}

	[Fact]
	public void J19_HitsWearDownHPThenDeathIsBroadcastAndTheCorpseRemoved()
	{
		Engine.Build(() => {
			var cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			new GameObject("UI Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
		});
		var bar = Engine.Prefab(() => { var go = new GameObject("HP Bar"); go.AddComponent<UISlider>(); return go; });
		var loot = Engine.Prefab(() => new GameObject("Loot"));
		var unit = World.Unit("Goblin", new Vector2(3, 3), 10);
		unit.HPBar = bar;
		unit.removeCorpseTime = 1;
		unit.resistances = new System.Collections.Generic.List<SimpleHPHolder.Resistance> {
			new SimpleHPHolder.Resistance { type = Damager.ElementType.Fire, damageRatio = 0.5f } };
		Engine.Build(() => {
			var go = new GameObject("Spawner");
			go.transform.position = TileBase.LocalToWorld(new Vector2(2, 2));
			go.AddComponent<TargetMarker>().targets.Add(new Vector2(1, 1));
			go.AddComponent<AddRandomSpawnObject>().objectToSpawn = loot;
		});
		Engine.Run(3);
		Assert.NotNull(unit.GetComponent<RandomSpawnObject>());

		unit.hitable.GotHit(new Damager(4) { damageType = Damager.ElementType.Fire });
		Assert.Equal(8, unit.hp);
		var slider = ShmUtils.Singleton<NTDSettings>.Instance.dynamicGUIElementsBack.GetComponentInChildren<UISlider>();
		Assert.Equal(0.8f, slider.sliderValue, 3);

		unit.hitable.GotHit(new Damager(8));
		Engine.Run(2);
		Assert.True(unit.hitable.IsDead());
		Assert.Null(unit.GetComponent<RandomSpawnObject>());
		Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("Loot") && t.position == TileBase.LocalToWorld(new Vector2(3, 3)));
		Assert.True(unit);
		Engine.RunSeconds(1.1f);
		Assert.False(unit);
		Assert.Empty(Engine.exceptions);
	}
}
