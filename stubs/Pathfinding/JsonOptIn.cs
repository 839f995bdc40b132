// Stand-in for the A* Pathfinding Project's JsonFx JsonOptIn attribute (3.x graph serialization): a mark only.
namespace Pathfinding.Serialization.JsonFx {
	public class JsonOptInAttribute : System.Attribute {
	}
}
