using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The level editor's map as a scene holds it: a TileBase with a paintable ground plane and a model plane under it.
static class EditorWorld
{
	public static TileBase Map(out PaintablePlane ground, out ModelPlane models)
	{
		TileBase tb = null;
		Engine.Build(() => {
			tb = new GameObject("Map").AddComponent<TileBase>();
			tb.dimensions = new Vector2(10, 10);
			tb.AddPaintablePlane();
			tb.AddModelPlane();
		});
		ground = tb.GetComponentInChildren<PaintablePlane>();
		models = tb.GetComponentInChildren<ModelPlane>();
		// Both planes start in edit mode, because the model brush lives only while its plane is in
		// edit mode (see BrushesGoWhenEditingEnds).
		ground.inEditMode = models.inEditMode = true;
		return tb;
	}

	public static GameObject Model(string name)
	{
		// The map keeps this prefab object itself (tests check it with Assert.Same), while the
		// scene gets a copy whose name only starts with the given one.
		return Engine.Prefab(() => new GameObject(name));
	}

	// The painted quads' lower-left corners.
	public static List<Vector2> Tiles(PaintablePlane plane)
	{
		Vector3[] v = plane.GetComponent<MeshFilter>().sharedMesh.vertices;
		var ret = new List<Vector2>();
		// Each painted tile is four vertices with its lower-left corner first, so every fourth
		// vertex stands for one tile; 24 vertices give 6 tiles.
		for (int i = 0; i < v.Length; i += 4) ret.Add(v[i]);
		return ret;
	}
}

/// <summary>
/// Tests in the same xUnit collection never run in parallel, which keeps the shared static engine
/// state to one test at a time.
/// </summary>
[Collection("Engine")]
public class EditorTests
{
	public EditorTests() { MiscWorld.Fresh(); }

	// The editor paints ground with a 2x1 brush, places, turns and removes models, and lays a flat terrain.
	[Fact]
	public void EditorPaintsGroundPlacesModelsAndLaysFlatTerrain()
	{
		PaintablePlane ground;
		ModelPlane models;
		TileBase tb = EditorWorld.Map(out ground, out models);
		GameObject rock = EditorWorld.Model("Rock");

		// A selection size of (1, 0) adds one tile to the right of the clicked one, giving a 2x1
		// brush of two quads, or 8 vertices.
		ground.selectionSize = new Vector2(1, 0);
		ground.tileOffset = new Vector2(2, 3);
		Brush brush = Brush.CreateBrush(ground, new Material(Shader.Find("Tiles/Unlit")));
		brush.plane = ground;
		brush.UpdateBrush(ground);
		Assert.Equal(8, brush.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
		ground.DrawTile(new Vector2(4, 6));
		// The second tile lies one grid step, 2 here, to the right of the clicked one.
		Assert.Equal(new[] { new Vector2(4, 6), new Vector2(6, 6) }, EditorWorld.Tiles(ground));

		models.Add(rock, new Vector2(3.2f, 4.7f), 1);
		// Any point in a tile picks that tile: (3.9, 4.1) is in the same cell as (3.2, 4.7), so
		// the turn goes from 1 to 2 quarters, or 180 degrees.
		models.RotateAt(new Vector2(3.9f, 4.1f));
		GameObject live = models.FindLiveObjectAtPosition(new Vector2(3.5f, 4.5f));
		Assert.Equal(2, models.models.At(3.5f, 4.5f).rotation);
		// Map x goes to world x and map y goes to world z, with the model standing at y = 0.
		Assert.Equal(new Vector3(3.5f, 0, 4.5f), live.transform.position);
		Assert.Equal(180f, live.transform.rotation.eulerAngles.y, 2);
		models.RemoveAt(new Vector2(3.1f, 4.9f));
		Assert.Equal(0, models.models.Count);
		// A destroyed Unity object compares as false, so this checks that the live model was
		// destroyed along with its entry.
		Assert.False(live);

		tb.AddTerrainPlane();
		Terrain terrain = tb.GetComponentInChildren<Terrain>();
		Assert.Equal(new Vector2(0.5f, 0.5f), TileBase.LocalToTerrainNormalized(tb.dimensions * 0.5f));
		Assert.Same(terrain.terrainData, terrain.GetComponent<TerrainCollider>().terrainData);
		// The heights are read from the non-public field of this TerrainData.
		var heights = (float[,])typeof(TerrainData).GetField("heights", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(terrain.terrainData);
		Assert.All(heights.Cast<float>(), h => Assert.Equal(0.5f, h));
		// Every height sits at half the terrain's range, and the terrain is lowered by half its
		// height, so the flat surface lies at y = 0, where the models stand.
		Assert.Equal(0f, terrain.GetPosition().y + terrain.terrainData.size.y * 0.5f);
		Assert.Empty(Engine.exceptions);
	}
}

[Collection("Engine")]
public class GroundPaintingTests
{
	public GroundPaintingTests() { MiscWorld.Fresh(); }

	/// <summary>
	/// Brush and painted UVs may differ by whole texture repeats, so both are cut to their
	/// fraction. The 0.001 nudge sends a value just under a whole number, such as 1.9995, to about
	/// 0 (-0.0005) rather than near 1.
	/// </summary>
	static Vector2 Wrap(Vector2 uv) { return new Vector2(uv.x - Mathf.Floor(uv.x + 0.001f), uv.y - Mathf.Floor(uv.y + 0.001f)); }

	// A brush dragged left and down covers 2x3 tiles; the brush shows, corner for corner, the texture tiles it lays.
	[Fact]
	public void BrushShapeMatchesThePaintedTiles()
	{
		PaintablePlane ground;
		ModelPlane models;
		EditorWorld.Map(out ground, out models);
		// A negative x drags left; a y of 2 adds two rows, laid downward from the clicked tile.
		ground.selectionSize = new Vector2(-1, 2);
		ground.tileOffset = new Vector2(3, 1);
		Mesh brush = Brush.UpdateBrushes(ground);
		ground.DrawTile(new Vector2(4, 6));

		Mesh painted = ground.GetComponent<MeshFilter>().sharedMesh;
		// 2 x 3 tiles of four vertices each give 24 vertices.
		Assert.Equal(24, painted.vertices.Length);
		Assert.Equal(new[] { new Vector2(4, 6), new Vector2(2, 6), new Vector2(4, 4), new Vector2(2, 4), new Vector2(4, 2), new Vector2(2, 2) }, EditorWorld.Tiles(ground));
		// Brush vertices are in grid units relative to the clicked tile, so they match the painted
		// ones once scaled by gridSize and moved to (4, 6).
		Assert.Equal(brush.vertices.Select(v => new Vector3(4, 6) + v * ground.gridSize), painted.vertices);
		Assert.Equal(brush.uv.Select(Wrap), painted.uv.Select(Wrap));
		Assert.Equal(brush.triangles, painted.triangles);
	}

	// Painting over a tile changes its texture only; erasing takes its quad out and keeps the others whole.
	[Fact]
	public void RepaintChangesTextureAndEraseRemovesTheQuad()
	{
		PaintablePlane ground;
		ModelPlane models;
		EditorWorld.Map(out ground, out models);
		ground.DrawTile(new Vector2(0, 0));
		ground.DrawTile(new Vector2(2, 0));
		ground.DrawTile(new Vector2(4, 0));
		Mesh mesh = ground.GetComponent<MeshFilter>().sharedMesh;
		Vector2[] before = mesh.uv;

		ground.tileOffset = new Vector2(1, 0);
		ground.DrawTile(new Vector2(2, 0));
		Assert.Equal(12, mesh.vertices.Length);
		// before[4] is the first corner of the middle quad. A tileOffset x of 1 moves its UV by
		// one atlas tile, 1 / tileCount, without adding vertices.
		Assert.Equal(before[4] + new Vector2(1f / ground.tileCount, 0), mesh.uv[4]);
		Assert.Equal(before[0], mesh.uv[0]);

		ground.DrawTile(new Vector2(2, 0), true);
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(4, 0) }, EditorWorld.Tiles(ground));
		// The last quad's indices drop by four to close the gap, and each quad keeps the pattern
		// 0,2,1,2,0,3 offset by its first vertex.
		Assert.Equal(new[] { 0, 2, 1, 2, 0, 3, 4, 6, 5, 6, 4, 7 }, mesh.triangles);
		Assert.Equal(8, mesh.uv.Length);
		// Erasing a tile that was never painted leaves the mesh as it is.
		ground.DrawTile(new Vector2(8, 8), true);
		Assert.Equal(8, mesh.vertices.Length);
	}

	// Fill clears the plane and covers the map and its overdraw border with whole brush steps.
	[Fact]
	public void FillCoversTheMapAndItsBorder()
	{
		PaintablePlane ground;
		ModelPlane models;
		EditorWorld.Map(out ground, out models);
		ground.DrawTile(new Vector2(1, 1));
		ground.Fill();
		List<Vector2> tiles = EditorWorld.Tiles(ground);
		// x runs from -10 to 18 in steps of 2, giving 15 columns; y runs from -12 to 18, giving 16
		// rows. That is 240 tiles for a 10x10 map.
		Assert.Equal(15 * 16, tiles.Count);
		// The tile painted before the fill is gone, and (1, 1) is off the fill's even grid.
		Assert.DoesNotContain(new Vector2(1, 1), tiles);
		Assert.Equal(new Vector2(-10, -12), new Vector2(tiles.Min(t => t.x), tiles.Min(t => t.y)));
		Assert.Equal(new Vector2(18, 18), new Vector2(tiles.Max(t => t.x), tiles.Max(t => t.y)));
	}
}

[Collection("Engine")]
public class ModelPlacingTests
{
	PaintablePlane ground;
	ModelPlane models;
	TileBase map;
	GameObject rock, tree;

	public ModelPlacingTests()
	{
		MiscWorld.Fresh();
		rock = EditorWorld.Model("Rock");
		tree = EditorWorld.Model("Tree");
		map = EditorWorld.Map(out ground, out models);
	}

	// A model lands on its tile's centre; a second one on that tile takes the first one's place.
	[Fact]
	public void AddSnapsToTheTileAndReplacesWhatWasThere()
	{
		models.Add(rock, new Vector2(1.9f, 0.1f));
		models.Add(tree, new Vector2(1.2f, 0.8f), 3);
		// Both points fall in cell (1, 0), so the tree replaces the rock rather than adding a
		// second entry.
		Assert.Equal(1, models.models.Count);
		Assert.Same(tree, models.GetModelAtPosition(new Vector2(1.5f, 0.5f)));
		Assert.Single(models.liveObjects);
		GameObject live = models.FindLiveObjectAtPosition(new Vector2(1.5f, 0.5f));
		Assert.StartsWith("Tree", live.name);
		Assert.Equal(270f, live.transform.rotation.eulerAngles.y, 2);
	}

	// Turning goes a quarter at a time and wraps after three; a set turn is taken as given.
	[Fact]
	public void RotationWrapsAndTurnsTheLiveModel()
	{
		models.Add(rock, new Vector2(0.5f, 0.5f), 3);
		models.RotateAt(new Vector2(0.5f, 0.5f));
		// Rotation 3 plus a quarter wraps to 0.
		Assert.Equal(0, models.models.At(0.5f, 0.5f).rotation);
		Assert.Equal(0f, models.FindLiveObjectAtPosition(new Vector2(0.5f, 0.5f)).transform.rotation.eulerAngles.y, 2);
		// (0.7, 0.2) picks the same cell, and the rotation is set, not added.
		models.SetRotationAt(new Vector2(0.7f, 0.2f), 2);
		Assert.Equal(2, models.models.At(0.5f, 0.5f).rotation);
		Assert.Equal(180f, models.FindLiveObjectAtPosition(new Vector2(0.5f, 0.5f)).transform.rotation.eulerAngles.y, 2);
	}

	// The layout turns a quarter round a centre (models turn with it, flips kept), mirrors across it (each model its mirror image),
	// and four turns bring it back.
	[Fact]
	public void RotateAndMirrorMoveModelsAroundACentre()
	{
		models.Add(rock, new Vector2(0.5f, 0.5f));
		models.Add(tree, new Vector2(2.5f, 0.5f), 3);
		models.models.At(2.5f, 0.5f).flipHoriz = true;

		// In this case the cell at (2, 0) lands on (0, -2), with centre (0.5, -1.5), while cell
		// (0, 0) keeps its place; the tree's rotation goes from 3 to 0.
		models.RotateAndMirror(Vector2.zero, 1, false);
		Assert.Same(rock, models.GetModelAtPosition(new Vector2(0.5f, 0.5f)));
		ModelMap.ModelInstance turned = models.models.At(0.5f, -1.5f);
		Assert.Same(tree, turned.obj);
		Assert.Equal(0, turned.rotation);
		Assert.True(turned.flipHoriz);
		GameObject live = models.FindLiveObjectAtPosition(new Vector2(0.5f, -1.5f));
		Assert.Equal(new Vector3(0.5f, 0, -1.5f), live.transform.position);
		Assert.Equal(-1f, live.transform.localScale.x);
		Assert.Equal(2, models.liveObjects.Count);

		// The corner is off-centre on both axes, so both a turn and a flip move it.
		Vector3 corner = new Vector3(0.3f, 0, 0.1f);
		Vector3 rockCorner = models.FindLiveObjectAtPosition(new Vector2(0.5f, 0.5f)).transform.TransformPoint(corner);
		Vector3 treeCorner = live.transform.TransformPoint(corner);
		// Mirroring about centre x = 2 sends a tile centre at 0.5 to 4.5. Any point's x goes to 5
		// - x, which the corner checks confirm on each model.
		models.RotateAndMirror(new Vector2(2, 0), 0, true);
		Assert.Same(rock, models.GetModelAtPosition(new Vector2(4.5f, 0.5f)));
		Assert.Same(tree, models.GetModelAtPosition(new Vector2(4.5f, -1.5f)));
		Vector3 mirrored = models.FindLiveObjectAtPosition(new Vector2(4.5f, 0.5f)).transform.TransformPoint(corner);
		Assert.Equal(new Vector3(5 - rockCorner.x, 0, rockCorner.z), mirrored);
		mirrored = models.FindLiveObjectAtPosition(new Vector2(4.5f, -1.5f)).transform.TransformPoint(corner);
		Assert.Equal(new Vector3(5 - treeCorner.x, 0, treeCorner.z), mirrored);

		// Four quarter turns about any centre bring the cells and rotations back, and no live
		// objects are added.
		for (int i = 0; i < 4; i++) models.RotateAndMirror(new Vector2(1, 1), 1, false);
		Assert.Same(rock, models.GetModelAtPosition(new Vector2(4.5f, 0.5f)));
		Assert.Equal(0, models.models.At(4.5f, -1.5f).rotation);
		Assert.Equal(2, models.liveObjects.Count);
	}

	// Removing takes only the model on that tile; an empty tile is left as it is.
	[Fact]
	public void RemoveTakesOnlyTheModelOnThatTile()
	{
		models.Add(rock, new Vector2(0.5f, 0.5f));
		models.Add(tree, new Vector2(0.5f, 1.5f));
		models.RemoveAt(new Vector2(5.5f, 5.5f));
		Assert.Equal(2, models.models.Count);
		// (0.9, 1.1) lies in cell (0, 1), the tree's cell.
		models.RemoveAt(new Vector2(0.9f, 1.1f));
		Assert.Null(models.models.At(0.5f, 1.5f));
		Assert.Same(rock, models.GetModelAtPosition(new Vector2(0.5f, 0.5f)));
		Assert.Single(models.liveObjects);
	}

	// While the map is switched off the editor's model edits are not taken.
	[Fact]
	public void DisabledMapTakesNoModelEdits()
	{
		models.Add(rock, new Vector2(0.5f, 0.5f));
		map.enabled = false;
		models.Add(tree, new Vector2(1.5f, 0.5f));
		models.RotateAt(new Vector2(0.5f, 0.5f));
		models.RemoveAt(new Vector2(0.5f, 0.5f));
		Assert.Equal(1, models.models.Count);
		Assert.Equal(0, models.models.At(0.5f, 0.5f).rotation);
	}

	// The brushes live only while their plane is edited outside play: the ground brush goes at the first frame of play,
	// the model brush once its plane leaves edit mode.
	[Fact]
	public void BrushesGoWhenEditingEnds()
	{
		map.enabled = false;
		Brush brush = Brush.CreateBrush(ground, new Material(Shader.Find("Tiles/Unlit")));
		brush.plane = ground;
		var modelBrush = new GameObject(ModelPlane.modelBrushName).AddComponent<ModelBrush>();
		modelBrush.mp = models;
		// This first step starts play.
		Engine.Step();
		Assert.False(brush);
		Assert.True(modelBrush);
		models.inEditMode = false;
		Engine.Step();
		Assert.False(modelBrush);
		Assert.Empty(Engine.exceptions);
	}
}

[Collection("Engine")]
public class FillDataTests
{
	public FillDataTests() { MiscWorld.Fresh(); }

	static FillData.FillMap Corner()
	{
		var map = new FillData.FillMap();
		// All nine cells are set first, so only the two placed below differ from empty; each axis
		// of the 3x3 pattern runs from 0 to 2.
		for (int i = 0; i < 9; i++) map.neighbors[i] = FillData.DataType.empty;
		map.SetNeighbor(0, 0, FillData.DataType.something);
		map.SetNeighbor(1, 0, FillData.DataType.dontcare);
		map.objects.Add(new FillData.ObjectListElement());
		return map;
	}

	// A fill pattern turns a quarter (top-left corner to bottom-left), mirrors on either axis, keeps its objects,
	// and four turns give it back.
	[Fact]
	public void FillPatternsTurnAndMirror()
	{
		FillData.FillMap map = Corner();
		FillData.FillMap turned = map.CloneRotate90();
		// A quarter turn sends (0, 0) to (0, 2) and (1, 0) to (0, 1).
		Assert.Equal(FillData.DataType.something, turned.GetNeighbor(0, 2));
		Assert.Equal(FillData.DataType.dontcare, turned.GetNeighbor(0, 1));
		// The object list is shared by the turned copy, not copied.
		Assert.Same(map.objects, turned.objects);
		Assert.Equal(map.neighbors, turned.CloneRotate90().CloneRotate90().CloneRotate90().neighbors);

		// A horizontal flip mirrors the second index: (0, 0) goes to (0, 2) and (1, 0) to (1, 2).
		Assert.Equal(FillData.DataType.something, map.CloneFlipHoriz().GetNeighbor(0, 2));
		Assert.Equal(FillData.DataType.dontcare, map.CloneFlipHoriz().GetNeighbor(1, 2));
		// A vertical flip mirrors the first index: (0, 0) goes to (2, 0), while (1, 0) stays on
		// the middle line.
		Assert.Equal(FillData.DataType.something, map.CloneFlipVert().GetNeighbor(2, 0));
		Assert.Equal(FillData.DataType.dontcare, map.CloneFlipVert().GetNeighbor(1, 0));
		Assert.Equal(map.neighbors, map.CloneFlipVert().CloneFlipVert().neighbors);
	}
}
