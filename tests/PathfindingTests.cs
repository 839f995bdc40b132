using UnityEngine;
using Xunit;

public class PathfindingTests {
	static void Box(int x, int y, bool isStatic) {
		var go = new GameObject("box");
		go.transform.position = TileBase.LocalToWorld(new Vector2(x + 0.5f, y + 0.5f));
		go.AddComponent<BoxCollider>();
		go.isStatic = isStatic;
	}

	[Fact]
	public void OrcPathGoesAroundARockAndFindsNoWayPastAClosedFence() {
		Engine.Reset();
		Engine.Build(() => {
			var settings = new GameObject("settings").AddComponent<NTDSettings>();
			settings.seekerSettings = new NTDSettings.SeekerSettings();
			settings.persistentObj = Engine.Prefab(() => {
				var persistent = new GameObject("persistent");
				persistent.AddComponent<Persistence>();
				return persistent;
			}).GetComponent<Persistence>();
			new GameObject("map").AddComponent<TileBase>().dimensions = new Vector2(10, 10);
			Box(3, 2, true);	// a rock on the straight way from (1, 2) to (5, 2)
			for (int x = 6; x <= 8; x++) {	// a fence (not static, as a gate) closing tile (7, 7) in
				for (int y = 6; y <= 8; y++) {
					if (x != 7 || y != 7) {
						Box(x, y, false);
					}
				}
			}
		});
		TileBase.CreateAstar();	// as TileBase.Start does
		AstarPath.active.Scan();

		var seeker = new GameObject("orc").AddComponent<Seeker>();
		seeker.traversableTags.tagsChange = 1;	// as TargetFollower asks first: not beside colliders
		var p = seeker.StartPath(new Vector3(1.5f, 0, 2.5f), new Vector3(5.5f, 0, 2.5f));
		Assert.Equal(PathCompleteState.Complete, p.CompleteState);
		Assert.Equal(new Vector3(1.5f, 0, 2.5f), p.vectorPath[0]);
		Assert.Equal(new Vector3(5.5f, 0, 2.5f), p.vectorPath[p.vectorPath.Count - 1]);
		Assert.Equal(5, p.vectorPath.Count);	// a step aside, diagonally past the rock
		Assert.DoesNotContain(new Vector3(3.5f, 0, 2.5f), p.vectorPath);

		var fenced = seeker.StartPath(new Vector3(1.5f, 0, 2.5f), new Vector3(7.5f, 0, 7.5f));
		Assert.Equal(PathCompleteState.Error, fenced.CompleteState);
		Assert.True(NTDSettings.IsTileGraphWalkable(new Vector2(7.5f, 7.5f)));

		seeker.traversableTags.tagsChange = -1;	// TargetFollower's second try: beside colliders too
		Assert.Equal(PathCompleteState.Complete, seeker.StartPath(new Vector3(1.5f, 0, 2.5f), new Vector3(7.5f, 0, 7.5f)).CompleteState);
		Assert.Empty(Engine.exceptions);
	}
}
