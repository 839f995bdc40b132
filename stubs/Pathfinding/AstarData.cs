// Stand-in for the A* Pathfinding Project's AstarData (3.x): the list of graphs.
namespace Pathfinding {
	public class AstarData {
		public NavGraph[] graphs = new NavGraph[0];

		// the only graph type here is GridGraph (and what derives from it): nothing to look up
		public void FindGraphTypes() {
		}

		public void AddGraph(NavGraph graph) {
			var list = new System.Collections.Generic.List<NavGraph>(graphs);
			list.Add(graph);
			graphs = list.ToArray();
		}
	}
}
